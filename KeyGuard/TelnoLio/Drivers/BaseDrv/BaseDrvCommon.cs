/*
 * Shared static helpers: one finds the folder of the running driver assembly, and the other
 * collects matching devices from a device tree.
 */
namespace TelnoLio.Drivers.BaseDrv
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using TelnoLio.Bastion.IKDv2;
    using TelnoLio.Addons.NDebug.Common;

    using Jaldevan.Bastion.Com;

    public static class BaseDrvCommon
    {
        public static string GetWorkPath()
        {
            string temp = "";
            try
            {
                // Cuts "\<assembly name>.dll" out of the assembly location, so
                // ...\Drivers\MyDrv.dll becomes ...\Drivers. On any error it logs the message and
                // returns an empty string.
                temp = Assembly.GetExecutingAssembly().Location.Replace(@"\" +
                                            Assembly.GetExecutingAssembly().GetName().Name + ".dll", "");
            }
            catch (Exception E) 
            {
                NDebugCommon.OutputDebugEvent(NDebugColor.Red, "BaseDrvInfo.GetWorkPath: " + E.Message + ", source: " + E.Source, "");
            }
            return temp; 
        }

        /// <summary>
        /// Works depth-first in pre-order: the device itself comes first when its DevType is in
        /// aDevTypes, followed by the matches from each child subtree in child order.
        /// </summary>
        public static List<IBSubDevice> GetChildsRecursive(IBSubDevice aChild, Array aDevTypes)
        {
            List<IBSubDevice> tempResult = new List<IBSubDevice>();

            if (Array.IndexOf(aDevTypes, aChild.DevType) != -1)
            {
                tempResult.Add(aChild);
            }

            for (int j = 0; j <= aChild.Childs.Count - 1; j++)
            {
                IBSubDevice tempChildDev = aChild.Childs[j] as IBSubDevice;
                tempResult.AddRange(GetChildsRecursive(tempChildDev, aDevTypes));
            }

            return tempResult;
        }
    }
}
