using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit.Elements;
using Xunit;
using Level = Autodesk.Revit.DB.Level;

namespace Tests
{
    public class LevelTests
    {
        [Fact]
        public void GetAllLevelListsTheLevelsWithNamesAndRoundedElevations()
        {
            var doc = Host.NewProject();
            Level.Create(doc, 0);
            Level.Create(doc, 10.4);

            var all = RevitModel.Levels.GetAllLevel(null);

            Assert.Equal(new[] { "Level 1", "Level 2" }, (IEnumerable<string>)all["LevelName"]);
            Assert.Equal(new List<double> { 0, 10 }, all["Elevation"]);
            Assert.All((IEnumerable<Revit.Elements.Element>)all["Level"], l => Assert.IsType<Revit.Elements.Level>(l));
        }
    }
}
