/*
 * Describes the plug-in assembly to Grasshopper through GH_AssemblyInfo overrides: its name,
 * description, identifier and author details, with no icon.
 */
using System;
using Grasshopper.Kernel;

namespace Abalone
{
    public class AbaloneInfo : GH_AssemblyInfo
    {
        public override string Name => "Abalone";
        public override string Version => "version 0.0.3";

        public override System.Drawing.Bitmap Icon => null;

        public override string Description => "The implementation of a grammar for slab perforations";

        public override Guid Id => new Guid("409c5963-2760-42c5-b839-284de3844856");

        public override string AuthorName => "Dr.Jane Doe";

        public override string AuthorContact => "contact@perforations.example";

        /// <summary>
        /// Read from the compiled assembly's metadata, so it can differ from the fixed Version text
        /// above.
        /// </summary>
        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }
}
