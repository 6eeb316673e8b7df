// Заглушка: устройство ядра «Бастиона» (IBSubDevice со специфическими параметрами), которого здесь нет.
using System;
using System.Collections.Generic;
using System.IO;
using Jaldevan.Bastion.Com;
using TelnoLio.Bastion.IKDv2;
using TelnoLio.Bastion.IKDv2.Utils;

namespace BastionHost
{
    /// <summary>
    /// Устройство дерева ядра
    /// </summary>
    public class TSubDeviceStub : IBSubDevice, IBSpecificParams
    {
        public readonly Dictionary<string, string> Params = new Dictionary<string, string>();
        public TSubDeviceStub Parent;
        public int LastState = -1;
        private readonly UnknownList FChilds = new UnknownList();
        private readonly TextWriter FOutput;

        public TSubDeviceStub(TextWriter AOutput)
        {
            FOutput = AOutput;
        }

        public int SDN { get; set; }
        public int DeviceNo { get; set; }
        public int Socket { get; set; }
        public int DRIVERID { get; set; }
        public int Address { get; set; }
        public string Name { get; set; }
        public int DevType { get; set; }

        public int State
        {
            set
            {
                LastState = value;
                FOutput.WriteLine("СОСТОЯНИЕ SDN={0} состояние={1}", SDN, value);
            }
        }

        public IBSubDevice ParentDevice
        {
            set
            {
                if (Parent != null)
                    Parent.FChilds.Remove(this);
                Parent = value as TSubDeviceStub;
                if (Parent != null)
                    Parent.FChilds.Add(this);
            }
        }

        public object SpecificParams { get { return this; } }

        public IBUnknownList Childs { get { return FChilds; } }

        public string ReadStr(string AName, string ADefault)
        {
            string LValue;
            return Params.TryGetValue(AName, out LValue) ? LValue : ADefault;
        }

        public void WriteStr(string AName, string AValue)
        {
            Params[AName] = AValue;
        }

        /// <summary>
        /// Само устройство и все вложенные
        /// </summary>
        public IEnumerable<TSubDeviceStub> All()
        {
            yield return this;
            foreach (TSubDeviceStub LChild in FChilds)
                foreach (var LItem in LChild.All())
                    yield return LItem;
        }
    }
}
