// Заглушка: .NET SDK ядра «Бастиона» (сборка TelnoLio.Bastion.IKDv2), которого здесь нет.
// Только те члены, которые вызывает драйвер; реализует их заглушка ядра (stubs/Host).
using System.Collections.Generic;
using System.Xml.Linq;
using Jaldevan.Bastion.Com;

namespace TelnoLio.Bastion.IKDv2
{
    /// <summary>Список COM-объектов ядра</summary>
    public interface IBUnknownList
    {
        int Count { get; }
        object this[int AIndex] { get; }
        void Add(object AItem);
    }

    /// <summary>Специфические параметры устройства</summary>
    public interface IBSpecificParams
    {
        string ReadStr(string AName, string ADefault);
        void WriteStr(string AName, string AValue);
    }

    /// <summary>Ядро, версия 2</summary>
    public interface IBCore2 : IBCore
    {
        IBChangeManager ChangeManager { get; }
        IBPersonInfoManager PersonInfoManager { get; }
        OPSGroup.Config.IBOPSGroupConfig OPSGroupConfig { get; }
    }

    /// <summary>Менеджер изменений: рассылает подписчикам изменения конфигурации и персонала</summary>
    public interface IBChangeManager
    {
        void Subscribe(IBPersInfoChangeSubscriber ASubscriber);
        void UnSubscribe(IBPersInfoChangeSubscriber ASubscriber);
    }

    /// <summary>Подписчик менеджера изменений</summary>
    public interface IBPersInfoChangeSubscriber
    {
        int DIN { get; }
        void OnChange(string AChangeInfo);
    }

    /// <summary>Запросы к данным персонала (XML-запрос, XML-ответ)</summary>
    public interface IBPersonInfoManager
    {
        XDocument GetPersonInfoEx(string ARequest);
    }

    /// <summary>Менеджер устройств, версия 2</summary>
    public interface IBDeviceManager2
    {
        IBUnknownList CloneLogicDevices(IBUnknownList ADevices, Devices.CloneFlags AFlags);

        /// <summary>Новое устройство под родителем, как клон: в дерево ядра попадает при SaveLogicDevice</summary>
        IBSubDevice CreateLogicDevice(IBSubDevice AParent, int ADevType);

        /// <summary>Запись клона (нового или изменённого) в дерево ядра: имя, адрес, тип, родитель, параметры</summary>
        void SaveLogicDevice(IBSubDevice ADevice);

        /// <summary>Удаление устройства из дерева ядра вместе с дочерними</summary>
        void DeleteLogicDevice(IBSubDevice ADevice);
    }
}

namespace TelnoLio.Bastion.IKDv2.Utils
{
    /// <summary>Простой список для IBUnknownList</summary>
    public class UnknownList : List<object>, IBUnknownList
    {
    }
}

namespace TelnoLio.Bastion.IKDv2.Devices
{
    [System.Flags]
    public enum CloneFlags
    {
        CF_SKIP_NOT_SOURCE = 1,
        CF_SKIP_NOT_TARGET = 2
    }
}

namespace TelnoLio.Bastion.IKDv2.OPSGroup.Config
{
    /// <summary>Конфигурация групп охраны-неохраны</summary>
    public interface IBOPSGroupConfig
    {
        IBDriverInstHWGroupInfo GetDriverInstHWGroupInfo(int ADeviceNo);
    }

    /// <summary>Аппаратные группы экземпляра драйвера</summary>
    public interface IBDriverInstHWGroupInfo
    {
        IBHWOPSGroupList HWOPSGroupList { get; }
    }

    public interface IBHWOPSGroupList
    {
        int Count { get; }
        IBHWOPSGroup this[int AIndex] { get; }
        IBHWOPSGroup Add(int AAddress, bool ACanModify);
        void DeleteGroup(IBHWOPSGroup AGroup);
    }

    public interface IBHWOPSGroup
    {
        int Address { get; }
        string Name { get; set; }
        bool CanModify { get; }
        IBDeviceInfoList DeviceInfoList { get; }
    }

    public interface IBDeviceInfoList
    {
        int Count { get; }
        IBDeviceInfo this[int AIndex] { get; }
        void Clear();
        void Add(IBSubDevice ADevice, bool ACanDisarm);
    }

    public interface IBDeviceInfo
    {
        IBSubDevice Device { get; }
        bool CanDisarm { get; }
    }
}
