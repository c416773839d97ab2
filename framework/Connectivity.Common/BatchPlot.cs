using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Connectivity.Services.Document;

namespace Connectivity.Common.BatchPlot
{
    /// <summary>Which file versions of an object a batch plot takes.</summary>
    public class TargetObjectSettings
    {
        public class Sources
        {
            /// <summary>Whether the latest versions are plotted rather than those the object links.</summary>
            public bool Latest { get; set; }
        }

        public TargetObjectSettings()
        {
            SourceSettings = new Sources();
        }

        /// <summary>Whether the files of related objects (such as the children of an item's BOM) are plotted too.</summary>
        public bool Related { get; set; }

        public Sources SourceSettings { get; private set; }
    }

    /// <summary>How the objects of a batch plot are described.</summary>
    public class PlotableObjectSettings
    {
    }

    /// <summary>What a batch plot keeps of an object, to find it again with the object's factory.</summary>
    public class PlotableObjectIdentity
    {
        public long PlotId { get; set; }
        public string PlotName { get; set; }
        public string PlotObjectUri { get; set; }
        public string RevisionLabel { get; set; }
    }

    /// <summary>An object whose files a batch plot can plot.</summary>
    public interface IPlotable
    {
        List<FileVersion> GetTargetFileVersions(TargetObjectSettings settings);
        string GetRevisions(PlotableObjectSettings settings);
        PlotableObjectIdentity PlotIdentity { get; }

        /// <summary>The IPlotableObjectFactory that makes the object again from its identity.</summary>
        Type FactoryType { get; }
    }

    public interface IPlotableObjectFactory
    {
        IPlotable Create(PlotableObjectIdentity identity, PlotableObjectSettings settings);
    }

    public static class PrinterUtil
    {
        /// <summary>The extensions of 3D model files, which a plot leaves out: only drawings are plotted.</summary>
        private static readonly string[] s_3dExtensions =
        {
            ".ipt", ".iam", ".ipn", ".sldprt", ".sldasm", ".prt", ".asm", ".step", ".stp", ".igs", ".iges", ".sat", ".x_t", ".x_b", ".stl", ".3ds", ".obj", ".jt", ".catpart", ".catproduct"
        };

        public static bool Is3DFile(string fileName)
        {
            return s_3dExtensions.Contains(Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant());
        }
    }
}
