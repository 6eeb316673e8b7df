/*
 * Describes a driver to the host: its id, the CLSID of its driver class, its version and an
 * ordered version history. It also serves database update scripts from a folder next to the
 * assembly. The host can ask which versions follow a given one and then fetch each version's .sql
 * script. Static COM registration hooks add or remove the component-category key that marks a
 * registered type as a custom device class.
 */
namespace TelnoLio.Drivers.BaseDrv
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;

    using Jaldevan.Bastion.Com;
    using TelnoLio.Addons.NDebug.Common;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    public class BaseDrvInfo : IBDriverInfo2, IBDriverInfo
    {
        private int FDriverID = 0;
        private Guid FDriverClassCLSID = Guid.Empty;
        private readonly List<string> FVersionHistoryList;
        /// <summary>
        /// This name is static, so all BaseDrvInfo instances share it, and it also serves as the
        /// source tag in this class's log messages.
        /// </summary>
        private static string FDriverName = "";

        private string FVersion;
        private string FUpdatePath;

        public BaseDrvInfo()
        {
            this.FDriverID = 0;
            this.FDriverClassCLSID = Guid.Empty;
            this.FUpdatePath = "Updates";
            this.FVersion = "0";
            this.FVersionHistoryList = new List<string>();
        }

        public string DriverName
        {
            get
            {
                return BaseDrvInfo.FDriverName;
            }
            set
            {
                BaseDrvInfo.FDriverName = value;
            }
        }

        public string UpdatePath
        {
            get
            {
                return this.FUpdatePath;
            }
            set
            {
                this.FUpdatePath = value;
            }
        }


        public string VERSION
        {
            get
            {
                return this.FVersion;
            }
            set
            {
                this.FVersion = value;
            }
        }

        /// <summary>
        /// GetVersionsHistory returns the entries that follow a given one, so the order of this
        /// list decides which versions a caller receives.
        /// </summary>
        public List<string> VersionHistoryList
        {
            get
            {
                return this.FVersionHistoryList;
            }
        }


        #region Реализация IBDriverInfo

        public virtual int DRIVERID 
        { 
            get
            {
                return this.FDriverID;
            }
            set
            {
                this.FDriverID = value;
            }
        }

        public virtual Guid DriverClassCLSID 
        {
            get
            {
                return this.FDriverClassCLSID;
            }
            set
            {
                this.FDriverClassCLSID = value;
            }
        }

        public virtual object GetScriptForVersion(string aVersion)
        {
            // The script path is <work path>\<UpdatePath>\<version>.sql, and UpdatePath is
            // "Updates" unless it has been changed.
            String tempSqlFormatStr = BaseDrvCommon.GetWorkPath() + @"\" + this.FUpdatePath + @"\" + aVersion + ".sql";

            string tempStrResult = "";
            if (File.Exists(tempSqlFormatStr))
            {
                // The file is read as code page 1251 and then converted from Unicode to 1251 and
                // back, so the result holds only characters that code page can encode. A missing
                // file gives an empty string and a log entry.
                tempStrResult = File.ReadAllText(tempSqlFormatStr, Encoding.GetEncoding(1251));

                byte[] uniBytes = Encoding.Unicode.GetBytes(tempStrResult);
                Encoding winEncoding = Encoding.GetEncoding(1251);

                byte[] winBytes = Encoding.Convert(Encoding.Unicode, winEncoding, uniBytes);
                tempStrResult = winEncoding.GetString(winBytes);
            }
            else
            {
                NDebugCommon.OutputDebugEvent(NDebugColor.Red, "BaseDrvInfo.GetScriptForVersion(aVersion="+aVersion+"), path=" + tempSqlFormatStr + " Ошибка: файл не найден", BaseDrvInfo.FDriverName);
            }


            return tempStrResult;
        }

        /// <summary>
        /// The value "-1" returns a copy of the whole list; otherwise the entries after the first
        /// match are returned. With history 1.0, 1.1, 1.2 and input "1.1", found is 1, the length
        /// is 3 - 1 - 1 = 1, and the array holds 1.2. The last version or an unknown one gives an
        /// empty array.
        /// </summary>
        public virtual object GetVersionsHistory(string aCurrentVersions)
        {
            string[] tempResult = new String[0];
            if (aCurrentVersions == "-1")
            {
                tempResult = new String[this.FVersionHistoryList.Count];
                this.FVersionHistoryList.CopyTo(tempResult);
            }
            else
            {
                int found = this.FVersionHistoryList.FindIndex(p => p == aCurrentVersions);
                if (found != -1)
                {
                    tempResult = new String[this.FVersionHistoryList.Count - found - 1];
                    this.FVersionHistoryList.CopyTo(found + 1, tempResult, 0, tempResult.Length);
                }
            }
            return tempResult;
        }

        public virtual String Version()
        {
            return this.FVersion;
        }
                
        #endregion

        #region регистрация и разрегистрация классов
        /// <summary>
        /// Runs during COM registration of type t and creates CLSID\{t GUID}\Implemented
        /// Categories\{IBCustomDeviceClass GUID} under HKEY_CLASSES_ROOT. Errors such as missing
        /// write rights are logged, not rethrown.
        /// </summary>
        [ComRegisterFunction]
        public static void OnRegister(Type t)
        {
            //Получаем GUID нашего драйвера
            Guid guid = t.GUID;
            try
            {
                //Получаем GUID IBCustomDeviceClass
                Guid tempCustomGuid = typeof(IBCustomDeviceClass).GUID;
                //Добавим ключик
                Registry.ClassesRoot.CreateSubKey(@"CLSID\" + guid.ToString("B") + @"\Implemented Categories\" + tempCustomGuid.ToString("B"));
            }
            catch (System.Exception E)
            {
                NDebugCommon.OutputDebugEvent(NDebugColor.Red, "Ошибка OnRegister(GUID=" + guid.ToString("B") + "): " + E.Message + " source: " + E.Source, BaseDrvInfo.FDriverName);
            }
        }

        /// <summary>
        /// Deletes the whole Implemented Categories subtree of t's CLSID, not just the category
        /// added at registration. A missing key or any other error is logged and swallowed.
        /// </summary>
        [ComUnregisterFunction]
        public static void OnUnRegister(Type t)
        {
            //Получаем GUID нашего драйвера
            Guid guid = t.GUID;
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + guid.ToString("B") + @"\Implemented Categories");
            }
            catch (System.Exception E)
            {
                NDebugCommon.OutputDebugEvent(NDebugColor.Red, "Ошибка OnUnRegister(GUID=" + guid.ToString("B") + "): " + E.Message + " source: " + E.Source, BaseDrvInfo.FDriverName);
            }
        }
        #endregion
    }
}
