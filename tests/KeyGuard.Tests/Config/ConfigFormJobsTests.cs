/*
 * Drives the KeyGuard configuration window through a fixture built over the core stub and checks
 * what reaches the core's device tree. Each test opens the form inside a using block, moves
 * through the tree by node captions with Select, reads and edits property-grid values with Grid,
 * and clicks items that Menu offers for the selected node. Edits must stay in the form until
 * ButtonOK: Param still returns the old value before OK, and after Cancel PrintedTree is
 * unchanged. After OK, several tests reopen the form with Open to show that the saved tree loads
 * back as it was written.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DriverConfig;
using Xunit;

namespace KeyGuard.Tests.Config
{
    /// <summary>
    /// Работы с окном конфигурации, открытым как из KeyGuardClass.DrvWindows(1), на ядре-заглушке
    /// </summary>
    public class ConfigFormJobsTests
    {
        [Fact]
        public void Open_ShowsDriverWithTemplateVersion_ServerCabinetsAndKeysFromCore()
        {
            using (var LFix = new TConfigFixture())
            {
                var LRoot = LFix.Form.TreeView.Nodes[0];
                Assert.Equal("Драйвер KeyGuard", LRoot.Text);
                Assert.Equal(new[] { "Сервер", "Ключницы" }, LRoot.Nodes.Cast<TreeNode>().Select(x => x.Text));
                Assert.Equal("1.0", LFix.Grid("Версия шаблона"));
                Assert.Equal(new[] { "Ключница 1", "Ключница 2" }, LRoot.Nodes[1].Nodes.Cast<TreeNode>().Select(x => x.Text));
                // Keys sit under the cabinet's first child node, the keys folder seen in the add
                // test, so the path goes down two levels below the cabinet.
                Assert.Equal(new[] { "Ключ 1", "Ключ 2" }, LRoot.Nodes[1].Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(x => x.Text));
                LFix.Select("Сервер");
                Assert.Equal("127.0.0.1", LFix.Grid("IPServer"));
                Assert.Equal("8000", LFix.Grid("PortServer"));
                Assert.Equal(new[] { "Сервер", "Ключницы" }, LFix.Select().Select(x => x.Name));
                Assert.Equal(new[] { "Сервер", "Ключницы" }, LFix.Form.ChildListView.Items.Cast<ListViewItem>().Select(x => x.Text));
                // Устройства не загрузились (у шаблона нет версии): окно не открывается с неполным деревом
                var LTemplate = TConfigFixture.Template();
                LTemplate.DocumentElement.RemoveAttribute("TemplateVersion");
                // ThrowsAny accepts any exception type, because only the refusal to open matters
                // here.
                Assert.ThrowsAny<Exception>(() => new ConfigForm(LFix.Core, 267, LTemplate, null));
            }
        }

        [Fact]
        public void CabinetIPAddress_OK_CoreHoldsIt()
        {
            using (var LFix = new TConfigFixture())
            {
                LFix.Select("Ключницы", "Ключница 1");
                Assert.Equal("127.0.0.2", LFix.Grid("IPAddress"));
                Assert.Equal("false", LFix.Grid("WriteLog"));
                // Only the form's grid changes here; the next assertion proves that SDN 110,
                // cabinet 1, still holds the old address in the core.
                LFix.Grid("IPAddress", "127.0.0.9");
                Assert.Equal("127.0.0.2", LFix.Param(110, "IPAddress"));
                LFix.Form.ButtonOK.PerformClick();
                // Это значение TKeyGuardInt.Reload читает через ReadStr("IPAddress")
                Assert.Equal("127.0.0.9", LFix.Param(110, "IPAddress"));
                // Cabinet 2 (SDN 120) keeps its own address, so OK writes only the device that was
                // edited.
                Assert.Equal("127.0.0.3", LFix.Param(120, "IPAddress"));
            }
        }

        [Fact]
        public void AddCabinet_AddKeysUntilMaxCount_DeleteKeys_OK_CoreMatches()
        {
            using (var LFix = new TConfigFixture())
            {
                LFix.Select("Ключницы");
                // The cabinets folder offers exactly one menu item, the one that adds a cabinet.
                var LAdd = Assert.Single(LFix.Menu());
                Assert.Equal("Добавить: Ключница", LAdd.Text);
                LAdd.PerformClick();
                var LCabinet = LFix.Form.SelectedDevice;
                // The new cabinet takes the next free number, 3, and is created with a single keys
                // folder.
                Assert.Equal("Ключница 3", LCabinet.Name);
                Assert.Equal("Ключи", Assert.Single(LCabinet).Name);
                var LKeys = LFix.Select("Ключницы", "Ключница 3", "Ключи");
                ToolStripItem LAddKey;
                // Adds keys until the menu stops offering an add item. The keys node is selected
                // again after each click so that Menu keeps reading that node's items.
                while ((LAddKey = LFix.Menu().FirstOrDefault(x => x.Tag is TAddingElementFromMenu)) != null)
                {
                    LAddKey.PerformClick();
                    LFix.Form.TreeView.SelectedNode = LKeys.TreeNode;
                }
                // Key addition stops at 100, and then the keys folder has no menu items left.
                Assert.Equal(100, LKeys.Count);
                Assert.Empty(LFix.Menu());
                LFix.Form.TreeView.SelectedNode = LKeys[1].TreeNode;
                Assert.Equal("Удалить", Assert.Single(LFix.Menu()).Text);
                LFix.Form.DeleteDevice(LKeys[1]);
                LFix.Form.DeleteDevice(LFix.Select("Ключницы", "Ключница 1", "Ключи", "Ключ 2"));
                LFix.Form.ButtonOK.PerformClick();

                // Key 2 of cabinet 1 is expected under SDN 113 (the group test lists 112 and 113
                // there), and after OK the core no longer has it.
                Assert.Null(LFix.Core.GetSubDeviceBySdn(113));
                var LCoreKeys = (BastionHost.TSubDeviceStub)LFix.Core.GetSubDeviceBySdn(LKeys.BSubDevice.SDN);
                // The core's children of the new keys folder match the form's keys by name and
                // address, in the same order.
                Assert.Equal(LKeys.Select(x => x.Name + "/" + x.Addr), ((System.Collections.Generic.IEnumerable<object>)LCoreKeys.Childs).Cast<BastionHost.TSubDeviceStub>().Select(x => x.Name + "/" + x.Address));
                Assert.Equal("[не указан]", LFix.Param(LKeys[0].BSubDevice.SDN, "RoomName"));
                // The keys folder's grandparent is SDN 102, so the new cabinet was saved under the
                // cabinets node.
                Assert.Equal(102, LCoreKeys.Parent.Parent.SDN);
                Assert.Equal(LFix.PrintedTree(), Reopened(LFix));
            }
        }

        /// <summary>
        /// Opens a fresh form on the same core and confirms it at once. Any data lost or changed by
        /// that load-and-save cycle shows up as a difference in the printed tree.
        /// </summary>
        private static string Reopened(TConfigFixture AFix)
        {
            AFix.Open().ButtonOK.PerformClick();
            return AFix.PrintedTree();
        }

        [Fact]
        public void Cancel_AfterChanges_CoreUnchanged()
        {
            using (var LFix = new TConfigFixture())
            {
                var LBefore = LFix.PrintedTree();
                LFix.Select("Ключницы");
                // The first menu item on the cabinets folder adds a cabinet, so Cancel has to
                // discard an addition, a grid edit and a deletion together.
                LFix.Menu()[0].PerformClick();
                LFix.Select("Сервер");
                LFix.Grid("PortServer", "9000");
                LFix.Form.DeleteDevice(LFix.Select("Ключницы", "Ключница 2"));
                LFix.Form.ButtonCancel.PerformClick();
                Assert.Equal(LBefore, LFix.PrintedTree());
            }
        }

        [Fact]
        public void Group_DevicesMoveBetweenLists_OK_KeepsGroup()
        {
            using (var LFix = new TConfigFixture())
            {
                LFix.Select("Ключницы");
                // The group tab appears only for a cabinet, not for the cabinets folder.
                Assert.DoesNotContain(LFix.Form.GroupTabPage, LFix.Form.RightTabs.TabPages.Cast<TabPage>());
                LFix.Select("Ключницы", "Ключница 1");
                Assert.Contains(LFix.Form.GroupTabPage, LFix.Form.RightTabs.TabPages.Cast<TabPage>());
                LFix.Form.RightTabs.SelectedTab = LFix.Form.GroupTabPage;
                var LAvailable = LFix.Form.GroupAvailableListBox;
                // Keys 112 and 113 belong to cabinet 1 and 122 is Key 3 of cabinet 2. Selecting
                // indices 0 and 2 moves 112 and 122, which leaves only 113 available.
                Assert.Equal(new[] { 112, 113, 122 }, LAvailable.Items.Cast<TDeviceNodeData>().Select(x => x.BSubDevice.SDN));
                LAvailable.SetSelected(0, true);
                LAvailable.SetSelected(2, true);
                LFix.Form.GroupAddButton.PerformClick();
                Assert.Equal(new[] { 113 }, LAvailable.Items.Cast<TDeviceNodeData>().Select(x => x.BSubDevice.SDN));
                LFix.Form.GroupSelectedListBox.SetSelected(0, true);
                // Removing the first selected entry, 112, leaves 122 as the only grouped key.
                LFix.Form.GroupRemoveButton.PerformClick();
                Assert.Equal(new[] { 122 }, LFix.Form.GroupSelectedListBox.Items.Cast<TDeviceNodeData>().Select(x => x.BSubDevice.SDN));
                LFix.Form.ButtonOK.PerformClick();

                // The group is stored on cabinet 110 as a parameter holding the grouped SDNs as
                // text, here just "122".
                Assert.Equal("122", LFix.Param(110, ConfigForm.GroupParamID));
                LFix.Open();
                LFix.Select("Ключницы", "Ключница 1");
                Assert.Equal("Ключ 3", Assert.Single(LFix.Form.GroupSelectedListBox.Items.Cast<TDeviceNodeData>()).Name);
                // Ключ из группы удаляется вместе с ключницей 2: группа его теряет
                LFix.Form.DeleteDevice(LFix.Select("Ключницы", "Ключница 2"));
                LFix.Form.ButtonOK.PerformClick();
                // Key 122 goes with cabinet 2, so the saved group parameter becomes empty.
                Assert.Equal("", LFix.Param(110, ConfigForm.GroupParamID));
            }
        }
    }
}
