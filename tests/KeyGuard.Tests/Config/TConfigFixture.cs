/*
 * Builds a stub core from a tree XML plus the sample persons file and opens a ConfigForm on it.
 * The form gets the driver's DRIVERID, the template beside the driver assembly and a TConfigParse.
 * Tests drive the form through this fixture: Select walks tree nodes by text and Grid reads or
 * sets a property-grid value. Param and PrintedTree read the core back after ButtonOK commits.
 * Form is public and assignable so a test can swap in a form with its own template; Dispose closes
 * whichever form is current.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using BastionHost;
using DriverConfig;
using KeyGuardConfigExt;
using KeyGuardDrv;
using TelnoLio.Bastion.IKDv2;

namespace KeyGuard.Tests.Config
{
    /// <summary>
    /// Ядро-заглушка с деревом из файла и окно конфигурации, открытое так же, как KeyGuardClass.DrvWindows(1)
    /// </summary>
    public sealed class TConfigFixture : IDisposable
    {
        public readonly TCoreStub Core;
        public ConfigForm Form;

        /// <summary>
        /// A null ATreeXml uses the sample tree.xml; otherwise the text is written to a new temp
        /// file that the core loads instead.
        /// </summary>
        public TConfigFixture(string ATreeXml = null)
        {
            var LTree = Path.Combine(THostRun.Samples, "tree.xml");
            if (ATreeXml != null)
                File.WriteAllText(LTree = Path.GetTempFileName(), ATreeXml);
            Core = new TCoreStub(LTree, Path.Combine(THostRun.Samples, "persons.xml"), TextWriter.Null);
            Open();
        }

        /// <summary>Окно на ядре запущенной заглушки (THostRun)</summary>
        public TConfigFixture(TCoreStub ACore)
        {
            Core = ACore;
            Open();
        }

        /// <summary>Шаблон драйвера рядом со сборкой, как его берёт DrvWindows(1)</summary>
        public static XmlDocument Template()
        {
            var LTemplate = new XmlDocument();
            // CodeBase is a URI, and LocalPath turns it into a file path whose directory must hold
            // KeyGuardTemplate.xml.
            LTemplate.Load(Path.Combine(Path.GetDirectoryName(new Uri(typeof(KeyGuardClass).Assembly.CodeBase).LocalPath), "KeyGuardTemplate.xml"));
            return LTemplate;
        }

        public ConfigForm Open()
        {
            // Any previous form is disposed first, so Open can be called again to reopen on the
            // same core.
            Form?.Dispose();
            Form = new ConfigForm(Core, new KeyGuardClass().DRIVERID, Template(), new TConfigParse());
            Form.Show();
            return Form;
        }

        /// <summary>Выбор вершины дерева по пути имён от устройства драйвера</summary>
        public TDeviceNodeData Select(params string[] APath)
        {
            // The walk starts at the first root node, so paths begin below it; an empty path
            // selects that root, and First throws if a name is missing.
            var LNode = Form.TreeView.Nodes[0];
            foreach (var LName in APath)
                LNode = LNode.Nodes.Cast<TreeNode>().First(x => x.Text == LName);
            Form.TreeView.SelectedNode = LNode;
            return (TDeviceNodeData)LNode.Tag;
        }

        /// <summary>Значение свойства в таблице параметров</summary>
        public object Grid(string AName, string ANewValue = null)
        {
            // The property is looked up by name through TypeDescriptor on the grid's selected
            // object, optionally set, then read back.
            var LProperty = System.ComponentModel.TypeDescriptor.GetProperties(Form.PropertyGrid.SelectedObject)[AName];
            if (ANewValue != null)
                LProperty.SetValue(Form.PropertyGrid.SelectedObject, ANewValue);
            return LProperty.GetValue(Form.PropertyGrid.SelectedObject);
        }

        /// <summary>Пункты меню дерева для выбранной вершины</summary>
        public ToolStripItem[] Menu()
        {
            Form.BuildTreeMenu();
            return Form.TreeMenu.Items.Cast<ToolStripItem>().Where(x => !(x is ToolStripSeparator)).ToArray();
        }

        public string Param(int ASDN, string AID)
        {
            // Reads the committed value from the core sub-device's specific parameters, not from
            // the form.
            return (Core.GetSubDeviceBySdn(ASDN).SpecificParams as IBSpecificParams).ReadStr(AID, null);
        }

        public string PrintedTree()
        {
            var LWriter = new StringWriter();
            foreach (var LRoot in Core.Roots)
                Print(LRoot, "", LWriter);
            return LWriter.ToString();
        }

        private static void Print(TSubDeviceStub ADevice, string AIndent, StringWriter AWriter)
        {
            // One line per device, indented two spaces per level, with all its parameters, so two
            // prints compare as plain strings.
            AWriter.WriteLine($"{AIndent}[{ADevice.SDN}] {ADevice.Name} {ADevice.DevType} {ADevice.Address} " + string.Join(" ", ADevice.Params.Select(x => x.Key + "=" + x.Value)));
            foreach (TSubDeviceStub LChild in (System.Collections.Generic.IEnumerable<object>)ADevice.Childs)
                Print(LChild, AIndent + "  ", AWriter);
        }

        public void Dispose()
        {
            Form?.Dispose();
        }
    }
}
