/*
 * Gives Grasshopper this plugin assembly's name, description, id and author details, each fetched
 * from BleedSafe whenever read; no icon is supplied.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace CalleVik
{
    public class CalleVikInfo : GH_AssemblyInfo
    {
        public override string Name => BleedSafe.AssemblyName();

        public override Bitmap Icon => null;

        public override string Description => BleedSafe.AssemblyDescription();

        /// <summary>
        /// The returned string must be in a GUID format, or the Guid constructor throws
        /// FormatException.
        /// </summary>
        public override Guid Id => new Guid(BleedSafe.AssemblyId());

        public override string AuthorName => BleedSafe.AuthorName();

        public override string AuthorContact => BleedSafe.AuthorContact();
    }
}
