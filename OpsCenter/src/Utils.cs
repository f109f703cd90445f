/*
 * Resolves the folder AgroCAD data is read from and publishes it to Program._dirDados.
 * SetDataFolder builds the per-user registry subkey into _chaveUser before calling LeRegKey and
 * GravaRegKey, which both depend on it. A stored path is used only if that directory exists;
 * otherwise the default under basePathAgroCAD applies.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Net.Http;
using System.Windows.Forms;
using System.IO.Compression;
using OpsCenter.Sources.generated.v3;

namespace OpsCenter {
    class Utils {
        internal static string basePathAgroCAD = "C:\\Teltano\\AgroCAD";
        internal static string basePath = Path.GetDirectoryName(Application.ExecutablePath);

        internal static string _DataFolder = Path.Combine(basePathAgroCAD, "Data");

        private static string _DataFolderOri = Path.Combine(basePathAgroCAD, "Data");
        /// <summary>
        /// Read once at type initialization; null when absent, which SetDataFolder turns into an
        /// empty string.
        /// </summary>
        internal static object _user = Registry.GetValue("HKEY_CURRENT_USER\\Teltano", "Username", null);

        static string _chaveUser = string.Empty;
        internal static void SetDataFolder() {
            _DataFolder = Path.Combine(basePathAgroCAD, "Data");

            if (_user != null) {
                _user = _user.ToString();
                _chaveUser = "Teltano\\AgroCAD\\" + _user.ToString();
            }
            else {
                _user = "";
                _chaveUser = @"Teltano\AgroCAD";
            }

            string strPath = LeRegKey("PASTAIMP");

            if (!string.IsNullOrEmpty(strPath)) {
                try {
                    if(Directory.Exists(strPath)) {
                        _DataFolder = strPath;
                    }
                    else {
                        _DataFolder = _DataFolderOri;

                        GravaRegKey("PASTAIMP", strPath);
                    }
                }
                catch {
                    // Any failure checking the directory also falls back to the default folder.
                    _DataFolder =  _DataFolderOri;

                    GravaRegKey("PASTAIMP", strPath);
                }
            }
            else {
                _DataFolder = _DataFolderOri;

                // strPath is null or empty here, so GravaRegKey only ensures the subkey exists.
                GravaRegKey("PASTAIMP", strPath);
            }

            // For example, D:\Imp becomes D:\Imp/.
            if (!_DataFolder.EndsWith("\\") && !_DataFolder.EndsWith("/")) {
                _DataFolder += "/";
            }

            Program._dirDados = _DataFolder;
        }

        private static string LeRegKey(string key) {
            string valor = string.Empty;

            RegistryKey reg = Registry.CurrentUser.OpenSubKey(_chaveUser + "\\" + key);

            if (reg == null) {
                // Null marks a missing subkey; an existing subkey without a default value yields
                // an empty string.
                return null;
            }
            else {
                valor = reg.GetValue(null)?.ToString() ?? "";
                reg.Close();
            }

            return valor;
        }

        private static void GravaRegKey(string key, string valor) {
            RegistryKey reg = Registry.CurrentUser.OpenSubKey(_chaveUser + "\\" + key, true);

            if (reg == null) {
                reg = Registry.CurrentUser.CreateSubKey(_chaveUser + "\\" + key, true);
            }

            string valorReg = reg.GetValue(null)?.ToString() ?? "";

            // Writes only on change; a null valor leaves the value untouched.
            if (valor != null && valorReg != valor) {
                reg.SetValue(null, valor);
            }
            reg.Close();
        }
    }
}
