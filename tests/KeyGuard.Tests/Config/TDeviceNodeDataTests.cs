/*
 * Checks how ConfigForm builds TDeviceNodeData from a core tree and a template. Devices the
 * template allows are kept and missing default nodes are created. Absent parameters get template
 * defaults, and new devices take addresses and SDNs. Deleting a device resets Device-type
 * parameters that point to it. Each test loads the inline tree CTree through TConfigFixture.
 */
using System.Linq;
using System.Xml;
using DriverConfig;
using Xunit;

namespace KeyGuard.Tests.Config
{
    /// <summary>
    /// Правила TDeviceNodeData: загрузка по шаблону, вершины по умолчанию, значения по умолчанию, новые устройства
    /// </summary>
    public class TDeviceNodeDataTests
    {
        /// <summary>
        /// The cabinet has no children and the server no port. A type-99 device under the cabinet
        /// list and a type-43 device at address 7 are not shown by the form.
        /// </summary>
        const string CTree = @"<Devices>
  <Device SDN='100' DeviceNo='1' DRIVERID='267' DevType='42' Address='1' Name='Драйвер'>
    <Device SDN='101' DevType='43' Address='1' Name='Сервер'><Param ID='IPServer'>10.0.0.1</Param></Device>
    <Device SDN='102' DevType='43' Address='2' Name='Ключницы'>
      <Device SDN='110' DevType='44' Address='2' Name='К2'><Param ID='IPAddress'>127.0.0.5</Param></Device>
      <Device SDN='111' DevType='99' Address='1' Name='Чужое'/>
    </Device>
    <Device SDN='103' DevType='43' Address='7' Name='Вне шаблона'/>
  </Device>
</Devices>";

        /// <summary>
        /// The form shows only Сервер and Ключницы and fills PortServer 8000 and WriteLog false.
        /// Filling a default does not mark the server changed. The missing key group Ключи is
        /// created as a new, changed default node. SaveToCore puts the group under cabinet 110 and
        /// leaves the core's driver children 101, 102 and 103, including the unshown 103.
        /// </summary>
        [Fact]
        public void Load_KeepsTemplateDevices_CreatesMissingDefaultNodes_FillsDefaults()
        {
            using (var LFix = new TConfigFixture(CTree))
            {
                var LDriver = LFix.Form.Drivers.Single();
                Assert.Equal(new[] { "Сервер", "Ключницы" }, LDriver.Select(x => x.Name));
                var LServer = LDriver[0];
                Assert.Equal("10.0.0.1", LServer.GetParamByID("IPServer").Value);
                Assert.Equal("8000", LServer.GetParamByID("PortServer").Value);
                Assert.False(LServer.IsChanged);
                var LCabinet = Assert.Single(LDriver[1]);
                Assert.Equal("false", LCabinet.GetParamByID("WriteLog").Value);
                var LKeys = Assert.Single(LCabinet);
                Assert.True(LKeys.IsNew && LKeys.IsChanged && LKeys.ParsedElement.IsDefaultNode);
                Assert.Equal("Ключи/43/1", $"{LKeys.Name}/{LKeys.DevType}/{LKeys.Addr}");
                Assert.Same(LDriver, LKeys.Driver);

                // Writes the form's tree into the core directly, without ButtonOK.
                LFix.Form.SaveToCore();
                var LCoreKeys = (BastionHost.TSubDeviceStub)LFix.Core.GetSubDeviceBySdn(LKeys.BSubDevice.SDN);
                Assert.Equal(110, LCoreKeys.Parent.SDN);
                Assert.Equal(new[] { 101, 102, 103 }, ((System.Collections.Generic.IEnumerable<object>)LFix.Core.Roots[0].Childs).Cast<BastionHost.TSubDeviceStub>().Select(x => x.SDN));
            }
        }

        [Fact]
        public void NewDevice_TakesFirstFreeAddress_TemplateDefaults_AndItsDefaultNodes()
        {
            using (var LFix = new TConfigFixture(CTree))
            {
                LFix.Select("Ключницы");
                var LCabinet = LFix.Form.AddDevice(LFix.Form.SelectedDevice.GetAddingElements().Single());
                Assert.Equal("Ключница 1/44/1", $"{LCabinet.Name}/{LCabinet.DevType}/{LCabinet.Addr}");
                Assert.Equal(new[] { "127.0.0.1", "false" }, LCabinet.Params.Select(x => x.Value));
                // The cabinet list's adding element allows at most 16 cabinets.
                Assert.Equal(16, LFix.Form.SelectedDevice.Parent.GetAddingElements().Single().MaxCount);
                var LKey = LFix.Form.AddDevice(LFix.Select("Ключницы", "Ключница 1", "Ключи").GetAddingElements().Single());
                Assert.Equal(new[] { "0", "0", "", "[не указан]" }, LKey.Params.Select(x => x.Value));
                Assert.Equal(LKey.Parent.BSubDevice.SDN + 1, LKey.BSubDevice.SDN);
            }
        }

        /// <summary>
        /// Loads a template where the server's Main is a Device parameter with default -1, then
        /// points Main at 110 (К2). Deleting К2 resets Main to -1, first in the form and after
        /// commit in the core, and removes SDN 110. The root grid shows template version 2.
        /// </summary>
        [Fact]
        public void DeleteDevice_ResetsParamsThatReferToIt()
        {
            using (var LFix = new TConfigFixture(CTree))
            {
                var LTemplate = new XmlDocument();
                LTemplate.LoadXml(@"<Template TemplateVersion='2'><Node DevType='42'>
  <DefaultNode DevType='43' Address='1'><Params><Param ID='Main' Type='Device' Default='-1'/><Param ID='IPServer'/></Params></DefaultNode>
  <DefaultNode DevType='43' Address='2'><Node DevType='44'/></DefaultNode></Node></Template>");
                LFix.Form.Dispose();
                // The form is rebuilt on the same core with this template and no parse object; 267
                // is the DRIVERID of the tree's driver device.
                LFix.Form = new ConfigForm(LFix.Core, 267, LTemplate, null);
                LFix.Form.Show();
                var LServer = LFix.Select("Сервер");
                LServer.GetParamByID("Main").Value = "110";
                // Referencing parameters are searched for the cabinet list's subtree; the single
                // hit is the server's Main pointing at К2.
                var LRef = Assert.Single(LFix.Form.GetParamsAsNodes(LFix.Select("Ключницы")));
                Assert.Same(LServer, LRef.Node);
                Assert.Equal("К2", LRef.ValueNode.Name);
                LFix.Form.DeleteDevice(LFix.Select("Ключницы", "К2"));
                Assert.Equal("-1", LServer.GetParamByID("Main").Value);
                LFix.Select();
                Assert.Equal("2", LFix.Grid("Версия шаблона"));
                LFix.Form.ButtonOK.PerformClick();
                Assert.Equal("-1", LFix.Param(101, "Main"));
                Assert.Null(LFix.Core.GetSubDeviceBySdn(110));
            }
        }
    }
}
