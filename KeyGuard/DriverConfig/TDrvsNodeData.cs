/*
 * Loads a driver's devices into a list of tree nodes as soon as the list is constructed. The
 * constructor stores the core, the form and the template and then calls GetData. GetData takes the
 * logic devices of the driver ID from the device manager and clones them. It wraps each clone in a
 * TDeviceNodeData built from the template's first element and attaches the driver instance's
 * hardware guard group info by device number. It also adds a template-version param to each node.
 * With no core the list stays empty, and a load error is logged and rethrown, so construction
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using System.Windows.Forms;

using TelnoLio.Bastion.IKDv2;
using TelnoLio.Bastion.IKDv2.Devices;
using TelnoLio.Bastion.IKDv2.OPSGroup.Config;
using Jaldevan.Bastion.Com;

namespace DriverConfig
{
    /// <summary>
    /// Список драйверов в дереве
    /// </summary>
    /// <seealso cref="System.Collections.Generic.List{DriverConfig.TDeviceNodeData}" />
    public class TDrvsNodeData : List<TDeviceNodeData>
    {
        /// <summary>
        /// Ядро
        /// </summary>
        readonly IBCore FCore;

        /// <summary>
        /// ID драйвера
        /// </summary>
        public readonly int DrvID;

        /// <summary>
        /// Главное окно
        /// </summary>
        readonly ConfigForm FMainForm;

        /// <summary>
        /// Полный Xml-документ
        /// </summary>
        readonly XmlDocument FFullTemplate;

        /// <summary>
        /// Конструктор списка драйверов в дереве
        /// </summary>
        /// <param name="AMainForm">Основная форма компоненты</param>
        /// <param name="ACore">Ядро Бастиона</param>
        /// <param name="ADrvID">ID драйвера</param>
        /// <param name="AFullTemplate">Шаблон в виде Xml-документа</param>
        /// <param name="ACancel">Токен для отмены операции</param>
        public TDrvsNodeData(ConfigForm AMainForm, IBCore ACore, int ADrvID, XmlDocument AFullTemplate, CancellationToken ACancel)
        {
            FCore = ACore;
            DrvID = ADrvID;
            FMainForm = AMainForm;
            FFullTemplate = AFullTemplate;
            // Loading runs inside the constructor, so the list is complete, or an exception has
            // been thrown, before the caller gets it.
            GetData(ACancel);
        }

        private void GetData(CancellationToken ACancel)
        {
            if (FCore != null)
            {
                try
                {
                    IBUnknownList ADevices =
                        FCore.DeviceManager.LogicDeviceListByDriverID(DrvID) as IBUnknownList;

                    // The nodes are built from the clones rather than the original logic devices,
                    // using the CF_SKIP_NOT_SOURCE and CF_SKIP_NOT_TARGET flags.
                    ADevices = (FCore.DeviceManager as IBDeviceManager2).CloneLogicDevices(ADevices, CloneFlags.CF_SKIP_NOT_SOURCE | CloneFlags.CF_SKIP_NOT_TARGET);

                    for (int i = 0; i < ADevices.Count; i++)
                    {
                        IBSubDevice ASubDevice = ADevices[i] as IBSubDevice;
                        // Every device uses the first child of the template's root as its element,
                        // with no parent node, no address (-1) and an empty name.
                        TDeviceNodeData ADeviceNodeData = new TDeviceNodeData(FMainForm, null, ASubDevice, FFullTemplate.DocumentElement.ChildNodes[0], ACancel, false, -1, "", false);
                        ADeviceNodeData.OPSGroupInfo = (FCore as TelnoLio.Bastion.IKDv2.IBCore2).OPSGroupConfig.GetDriverInstHWGroupInfo(ADeviceNodeData.BSubDevice.DeviceNo);
                        Add(ADeviceNodeData);
                        // The TemplateVersion attribute of the template root is shown as a param
                        // on every loaded device.
                        FMainForm.AddParam(ADeviceNodeData.Params, "Версия шаблона",
                                           FFullTemplate.DocumentElement.Attributes["TemplateVersion"].Value, "");
                    }
                }
                catch (Exception AE)
                {
                    BastionCommonConst.TLogCommonFunc.ErrorMes($"Ошибка загрузки устройств драйвера {DrvID}: {AE.Message}");
                    // Rethrowing after logging lets the constructor's caller see the failure.
                    throw;
                }
            }
        }
    }
}
