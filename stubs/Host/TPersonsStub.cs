// Заглушка: база персонала ядра «Бастиона», которой здесь нет.
// Отвечает на XML-запросы GetPersonInfoEx, которые делает драйвер, по файлу персон (уровни доступа и пропуска).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace BastionHost
{
    public class TPersonsStub
    {
        private readonly XElement FPersons;

        public TPersonsStub(string AFileName)
        {
            FPersons = XDocument.Load(AFileName).Root;
        }

        /// <summary>
        /// Ответ на запрос: уровни доступа с их устройствами (source='acc_levels') или пропуска уровня (source='cards')
        /// </summary>
        public XDocument Query(XDocument ARequest, IEnumerable<TSubDeviceStub> ADevices)
        {
            var LResult = new XElement("request_result", new XAttribute("status", 1));
            var LLevelId = (string)ARequest.Root.Element("acc_level")?.Attribute("id");
            switch ((string)ARequest.Root.Attribute("source"))
            {
                case "acc_levels":
                    var LFilter = ARequest.Root.Descendants("device").FirstOrDefault();
                    var LDIN = (int?)LFilter?.Attribute("DIN");
                    var LSDN = (int?)LFilter?.Attribute("SDN");
                    var LDevices = ADevices.ToDictionary(x => x.SDN);
                    foreach (var LLevel in FPersons.Elements("AccLevel").Where(x => LLevelId == null || (string)x.Attribute("ID") == LLevelId))
                    {
                        var LFound = LLevel.Elements("Device").Select(x => (int)x.Attribute("SDN"))
                            .Where(x => LDevices.ContainsKey(x) && (LDIN == null || LDevices[x].DeviceNo == LDIN) && (LSDN == null || x == LSDN)).ToList();
                        if (LFound.Count > 0)
                            LResult.Add(new XElement("acc_level", new XAttribute("id", (string)LLevel.Attribute("ID")),
                                new XElement("time_blocks", new XElement("time_block", new XElement("devices",
                                    LFound.Select(x => new XElement("device", new XAttribute("sdn", x))))))));
                    }
                    break;
                case "cards":
                    foreach (var LCard in FPersons.Elements("Card").Where(x => (string)x.Attribute("AccessLevel") == LLevelId))
                        LResult.Add(new XElement("card",
                            new XAttribute("name", (string)LCard.Attribute("Name") ?? ""),
                            new XAttribute("firstname", (string)LCard.Attribute("FirstName") ?? ""),
                            new XAttribute("secondname", (string)LCard.Attribute("SecondName") ?? ""),
                            new XAttribute("FC", (string)LCard.Attribute("FC")),
                            new XElement("PIN", (string)LCard.Attribute("PIN"))));
                    break;
                default:
                    LResult.SetAttributeValue("status", 0);
                    break;
            }
            return new XDocument(LResult);
        }
    }
}
