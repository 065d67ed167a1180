/*
 * Reads and writes values under HKEY_CURRENT_USER keys given by the caller. Reads never throw: a
 * missing key, a missing value or any exception returns the caller's default. The int reader also
 * falls back when the value is not an int or lies outside min..max. Writes create the key if
 * needed and report success as a bool. The class also holds the recommended window size and the
 * H.264 width table, where "MIN" maps to 0 and "MAX" to the same 1920 as "1920".
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace ASM970.Lib.RegistryAccess
{
    /// <summary>
    /// 設定レジストリ(HKEY_CURRENT_USER\SOFTWARE\Lorvolin\ASM970\…)の読み書き。
    /// </summary>
    public class ClsRegAccess
    {
        /// <summary>
        /// The path is relative to HKEY_CURRENT_USER, because readValue and writeValue open every
        /// key there.
        /// </summary>
        public const string REG_DISP = "SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp";
        public const string REG_DISP_MAXIMIZE = "Maximize";
        public const string REG_DISP_MAXIMIZE2 = "Maximize_2";
        public const string REG_DISP_MAXIMIZE3 = "Maximize_3";
        public const string REG_DISP_MAXIMIZE4 = "Maximize_4";

        /// <summary>推奨ウィンドウサイズ</summary>
        public const int Recommended_Res_Width = 1280;
        public const int Recommended_Res_Height = 1024;

        /// <summary>H.264解像度(横幅)の設定可能値。0 = 現在の解像度のまま</summary>
        public static readonly Dictionary<string, int> SupposedResolutions = new Dictionary<string, int>()
        {
            { "MIN", 0 },
            { "320", 320 },
            { "640", 640 },
            { "1280", 1280 },
            { "1920", 1920 },
            { "MAX", 1920 },
        };

        /// <summary>
        /// DWORD値を読む。値が無い、数値でない、または min～max の範囲外なら def を返す。
        /// </summary>
        public int getRegData(string key, string name, int def, int min, int max)
        {
            object value = readValue(key, name);
            // A string value such as "5" is not an int, so it also returns def.
            if (!(value is int))
            {
                return def;
            }
            int data = (int)value;
            // Both bounds are inclusive: with min 0 and max 3, a stored 3 is returned and a stored
            // 4 gives def.
            if (data < min || data > max)
            {
                return def;
            }
            return data;
        }

        /// <summary>文字列値を読む。値が無ければ def を返す。</summary>
        public string getRegData(string key, string name, string def)
        {
            object value = readValue(key, name);
            // Any stored kind is converted with ToString, so a DWORD 5 reads back as "5".
            return (value == null) ? def : value.ToString();
        }

        /// <summary>ウィンドウ位置・サイズを読む(負の値もそのまま)。値が無ければ def を返す。</summary>
        public int getRegDataPos(string key, string name, int def)
        {
            object value = readValue(key, name);
            // There is no range check here, so a stored -8 comes back unchanged.
            return (value is int) ? (int)value : def;
        }

        /// <summary>DWORD値を書く</summary>
        public bool setRegData(string key, string name, int value)
        {
            return writeValue(key, name, value, RegistryValueKind.DWord);
        }

        /// <summary>文字列値を書く</summary>
        public bool setRegistString(string key, string name, string value)
        {
            return writeValue(key, name, value, RegistryValueKind.String);
        }

        private object readValue(string key, string name)
        {
            try
            {
                // OpenSubKey opens the key read-only and returns null when it does not exist. The
                // using block releases the handle.
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(key))
                {
                    return (regKey == null) ? null : regKey.GetValue(name);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool writeValue(string key, string name, object value, RegistryValueKind kind)
        {
            try
            {
                // CreateSubKey opens the key for writing, creating it and any missing parent keys.
                using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key))
                {
                    regKey.SetValue(name, value, kind);
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as access denied, is reported only as false.
                return false;
            }
        }
    }
}
