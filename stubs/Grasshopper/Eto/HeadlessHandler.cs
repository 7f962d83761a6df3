// Stand-in for Rhino's Eto UI platform, written for this project: the handler behind every Eto widget.
// It keeps property values (a getter returns what was set, or a default), draws nothing, and raises
// through the widget's callback the events a real platform raises on its own: XChanged when a
// control's property X changes, Closing/Closed on Close, SelectionChanged when a grid's selection
// changes.

namespace Grasshopper.Headless
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Threading.Tasks;
    using Eto;
    using Eto.Forms;

    public class HeadlessHandler : DispatchProxy
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        Type handlerType;

        internal void Start(Type type)
        {
            handlerType = type;
            values["Enabled"] = true;
            values["Visible"] = !typeof(Window.IHandler).IsAssignableFrom(type);
            values["Checked"] = false;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            string name = method.Name;
            if (name.StartsWith("get_") && args.Length == 0)
                return Get(name.Substring(4), method.ReturnType);
            if (name.StartsWith("set_") && args.Length == 1)
            {
                Set(name.Substring(4), args[0]);
                return null;
            }
            switch (name)
            {
                case "Show":
                    Set("Visible", true);
                    break;
                case "ShowDialog":
                    // A common dialog (colour, file...) is open while this runs: the user acts in it.
                    EtoEvents.DialogShown?.Invoke((CommonDialog)Widget);
                    break;
                case "ShowModal":
                case "ShowModalAsync":
                    // A modal window is closed again by the time ShowModal returns.
                    Set("Visible", true);
                    Close();
                    break;
                case "Close":
                    Close();
                    break;
                case "Invoke":
                case "AsyncInvoke":
                    if (args.Length == 1 && args[0] is Action action)
                        action();
                    break;
                case "SelectRow":
                    Select(AllowMultiple ? SelectedRows.Concat(new[] { (int)args[0] }) : new[] { (int)args[0] });
                    break;
                case "UnselectRow":
                    Select(SelectedRows.Where(r => r != (int)args[0]));
                    break;
                case "SelectAll":
                    Select(Enumerable.Range(0, Rows));
                    break;
                case "UnselectAll":
                    Select(new int[0]);
                    break;
            }
            return Default(method.ReturnType);
        }

        object Get(string name, Type type)
        {
            if (name == "SelectedItems")
            {
                object[] items = (Get("DataStore", typeof(IEnumerable)) as IEnumerable)?.Cast<object>().ToArray() ?? new object[0];
                return SelectedRows.Where(r => r < items.Length).Select(r => items[r]).ToArray();
            }
            lock (values)
            {
                if (values.TryGetValue(name, out object value))
                    return value;
            }
            return Default(type);
        }

        void Set(string name, object value)
        {
            if (name == "SelectedRows")
            {
                Select((IEnumerable<int>)value ?? new int[0]);
                return;
            }
            object old;
            lock (values)
            {
                values.TryGetValue(name, out old);
                values[name] = value;
            }
            // A new data store starts with nothing selected.
            if (name == "DataStore")
                Select(new int[0]);
            if (!Equals(old, value) && typeof(Control.IHandler).IsAssignableFrom(handlerType))
                Raise("On" + name + "Changed", EventArgs.Empty);
        }

        static object Default(Type type)
        {
            if (type == typeof(void))
                return null;
            if (type == typeof(Task))
                return Task.FromResult(0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                Type result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result).Invoke(null, new[] { Default(result) });
            }
            // Collections come back empty rather than null.
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return Array.CreateInstance(type.GetGenericArguments()[0], 0);
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        Widget Widget => Get("Widget", typeof(Widget)) as Widget;

        bool AllowMultiple => (bool)Get("AllowMultipleSelection", typeof(bool));

        int[] SelectedRows => (int[])Get("SelectedRows", typeof(int[]));

        int Rows => (Get("DataStore", typeof(IEnumerable)) as IEnumerable)?.Cast<object>().Count() ?? 0;

        void Select(IEnumerable<int> rows)
        {
            int[] now = rows.Distinct().OrderBy(r => r).ToArray();
            int[] old;
            lock (values)
            {
                old = SelectedRows;
                values["SelectedRows"] = now;
            }
            if (!now.SequenceEqual(old))
                Raise("OnSelectionChanged", EventArgs.Empty);
        }

        void Close()
        {
            // A window that was never shown, or is already closed, has nothing to close.
            if (!(Widget is Window window) || !window.Loaded)
                return;
            var closing = new CancelEventArgs();
            Raise("OnClosing", closing);
            if (closing.Cancel)
                return;
            Set("Visible", false);
            Raise("OnClosed", EventArgs.Empty);
        }

        /// <summary>
        /// Calls the callback method of this handler's widget that has the given name and takes
        /// the widget and args, as a real platform does when the user acts; nothing if there is none.
        /// </summary>
        internal void Raise(string callbackMethod, EventArgs args)
        {
            Widget widget = Widget;
            object callback = (widget as ICallbackSource)?.Callback;
            if (callback == null)
                return;
            MethodInfo method = callback.GetType().GetInterfaces()
                .SelectMany(i => i.GetMethods())
                .FirstOrDefault(m => m.Name == callbackMethod && m.GetParameters().Length == 2
                    && m.GetParameters()[0].ParameterType.IsInstanceOfType(widget)
                    && m.GetParameters()[1].ParameterType.IsInstanceOfType(args));
            if (method == null)
                return;
            try
            {
                method.Invoke(callback, new object[] { widget, args });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
