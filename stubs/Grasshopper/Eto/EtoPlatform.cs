// Stand-in for Rhino's Eto UI platform, written for this project: Rhino supplies Eto.Forms with its
// platform at run time; no Eto platform package is served here, so this one registers a headless
// handler (HeadlessHandler) for every Eto handler interface. No window is drawn.

namespace Grasshopper.Headless
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Eto;
    using Eto.Forms;

    public static class EtoPlatform
    {
        static readonly object gate = new object();
        static Application application;

        /// <summary>
        /// Creates the headless platform and an Eto.Forms.Application on it, once, as Rhino does
        /// before any plug-in window is built.
        /// </summary>
        public static void Ensure()
        {
            lock (gate)
            {
                if (application != null)
                    return;
                var platform = new HeadlessPlatform();
                Platform.Initialize(platform);
                application = new Application(platform);
            }
        }
    }

    static class ModuleStart
    {
        /// <summary>
        /// Runs when this assembly loads, so the platform exists even for a component whose own
        /// field initializers build Eto windows (they run before any base constructor).
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start() { EtoPlatform.Ensure(); }
    }

    public class HeadlessPlatform : Platform
    {
        static readonly MethodInfo create = typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create));

        public override string ID => "Headless";

        public override bool IsDesktop => true;

        public HeadlessPlatform()
        {
            // Every handler interface Eto may ask for: the widgets' IHandler types and the shared
            // ones (SystemColors, Fonts, Keyboard, ...).
            foreach (Type type in typeof(Widget).Assembly.GetTypes())
            {
                if (!type.IsInterface || !type.IsNestedPublic || type.ContainsGenericParameters)
                    continue;
                if (!typeof(Widget.IHandler).IsAssignableFrom(type) && !type.Name.EndsWith("Handler"))
                    continue;
                Type handlerType = type;
                Add(handlerType, () => NewHandler(handlerType));
            }
        }

        static object NewHandler(Type type)
        {
            object proxy = create.MakeGenericMethod(type, typeof(HeadlessHandler)).Invoke(null, null);
            ((HeadlessHandler)proxy).Start(type);
            return proxy;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>The C# module-initializer attribute, which net48 lacks; the compiler only needs its name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}
