using System;
using System.IO;
using System.Linq;
using System.Xml;
using PlatinumView;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.PlatinumView
{
    // The settings.xml shipped with PlatinumView, read with the tag reader SettingsConnexion uses.
    public class ShippedSettingsTests
    {
        [Fact]
        public void TheDosimetryAreaUnitIsOneTheUnitsCatalogueKnows()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml"));
            string area = PlatinumTools.getXMLStringParameter("dosimetryAreaUnit", doc);

            // DAPDisplay and the generator settings page match the unit by its id among Units.getAll().
            Unit unit = Units.Instance.getAll().Single(u => u.myID == area);
            Assert.Equal(Units.Instance.cm2, unit);
        }
    }
}
