using System.Collections.Generic;
using DotSpatial.Data;
using OpsCenter.Sources.democlient.brokers;

namespace OpsCenter
{
    /// <summary>
    /// Post-processing of a downloaded operation shapefile in Program._dirDados.
    /// </summary>
    public static class NetTopologyLib
    {
        /// <summary>Names of the files that the last PercorreSHP wrote.</summary>
        public static List<string> _LSucess = new List<string>();

        /// <summary>
        /// Gives each shape the Elevation of its record as Z and saves the file under the same
        /// name; false when the file can't be read.
        /// </summary>
        public static bool PercorreSHP (string fileName)
        {
            _LSucess = new List<string>();
            IFeatureSet fs;
            try
            {
                fs = FeatureSet.Open(Program._dirDados + fileName);
            }
            catch
            {
                return false;
            }
            ShapefileDownloadBroker.AjustaElevacao(fs).SaveAs(Program._dirDados + fileName, true);
            _LSucess.Add(fileName);
            return true;
        }
    }
}
