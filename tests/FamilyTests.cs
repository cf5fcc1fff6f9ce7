using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using DynaMEP.Lib;
using RevitServices.Persistence;
using Xunit;
using static Tests.Host;
using DS = Autodesk.DesignScript.Geometry;

namespace Tests
{
    public class FamilyTests
    {
        private static Family NewValveFamily(Document doc)
        {
            var family = new Family(doc, "Gate Valve", BuiltInCategory.OST_MechanicalEquipment);
            new FamilySymbol(family, "Small");
            new FamilySymbol(family, "Large");
            return family;
        }

        private static Revit.Elements.Element PlaceValve(Family family)
        {
            // Single throws unless exactly one type of the family is named "Small", so every test
            // places the small type.
            var small = family.GetFamilySymbolIds().Select(family.Document.GetElement).Single(s => s.Name == "Small");
            return RevitModel.FamilyInstance.FamilyInstanceByPoint(null, DS.Point.ByCoordinates(1, 2, 0), (Revit.Elements.FamilyType)small.Wrap());
        }

        // A shared parameter file with a text and a number parameter in one group.
        private static string SharedParameterFile()
        {
            var file = Path.GetTempFileName();
            // Tab-separated lines in the column order of the *PARAM header; both parameters sit in
            // group 1, "MEP", and the file is left in the temp folder.
            File.WriteAllLines(file, new[]
            {
                "# This is a Revit shared parameter file.",
                "*META\tVERSION\tMINVERSION", "META\t2\t1",
                "*GROUP\tID\tNAME", "GROUP\t1\tMEP",
                "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE",
                "PARAM\t5b0c6f4e-2d1a-4c3b-9e8f-7a6b5c4d3e2f\tFlow Note\tTEXT\t\t1\t1\t\t1",
                "PARAM\t0f1e2d3c-4b5a-6978-8a9b-0c1d2e3f4a5b\tDesign Flow\tNUMBER\t\t1\t1\t\t1"
            });
            return file;
        }

        [Fact]
        public void FamilyInstanceNodesPlaceQueryAndEditFamiliesAndTypes()
        {
            var doc = NewProject();
            var family = NewValveFamily(doc);
            family.get_Parameter(BuiltInParameter.OMNICLASS_CODE).Set("23.75.70");
            family.get_Parameter(BuiltInParameter.OMNICLASS_DESCRIPTION).Set("Valves");
            // Set before placing, so the OmniClass and part type nodes read the family itself; the
            // part type comes back as the string "5".
            family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE).Set(5);

            var valve = PlaceValve(family);
            var instance = (FamilyInstance)valve.InternalElement;

            Assert.Equal("Small", instance.Symbol.Name);
            Assert.True(instance.Symbol.IsActive);
            Assert.Equal("Gate Valve", RevitModel.FamilyInstance.Family(valve).Name);
            Assert.Equal(valve.Id, RevitModel.FamilyInstance.GetAllFamilyInstance(null).Single().Id);
            Assert.Equal(valve.Id, RevitModel.FamilyInstance.FamilyInstanceByName(null, "Small").Single().Id);
            Assert.Equal(valve.Id, RevitModel.FamilyInstance.GetInstancesBySymbol(instance.Symbol).Single().Id);
            Near(1, 2, 0, RevitModel.FamilyInstance.PointReference(valve));
            Assert.Equal(instance.Id, RevitModel.FamilyInstance.Reference(valve).ElementId);
            Assert.Contains("FAMILY_SHARED", (List<string>)RevitModel.FamilyInstance.GetFamilyParameter(valve)["definitionName"]);
            var open = doc.Application.Documents.Size;
            Assert.Equal(new[] { false }, RevitModel.FamilyInstance.IsShared(valve));
            Assert.Equal(new[] { "FamilyInstance Is Shared" }, RevitModel.FamilyInstance.SetFamilyShared(valve, true));
            Assert.Equal(new[] { true }, RevitModel.FamilyInstance.IsShared(valve));
            Assert.Equal("23.75.70", RevitModel.FamilyInstance.OmniClassNumber(valve));
            Assert.Equal("Valves", RevitModel.FamilyInstance.OmniClassTitle(valve));
            Assert.Equal("5", RevitModel.FamilyInstance.PartType(valve));
            Assert.Equal(open, doc.Application.Documents.Size);

            Assert.IsType<Revit.Elements.FamilyType>(RevitModel.FamilyInstance.DuplicateFamilyType(valve, "Medium"));
            // Small, Large and the new Medium; Medium is renamed to Mid and then deleted, which
            // brings the count back to 2.
            Assert.Equal(3, family.GetFamilySymbolIds().Count);
            Assert.Equal(new[] { "Renamed" }, RevitModel.FamilyInstance.RenameFamilyType(valve, "Medium", "Mid"));
            Assert.Equal(new[] { "Deleted FamilyType Mid" }, RevitModel.FamilyInstance.DeleteFamilyType(valve, "Mid"));
            Assert.Equal(2, family.GetFamilySymbolIds().Count);
            // The placed instance itself switches type, so instance.Symbol reads "Large" with no
            // fresh lookup.
            RevitModel.FamilyInstance.ChangefamilyType(valve, "Large");
            Assert.Equal("Large", instance.Symbol.Name);
            RevitModel.FamilyInstance.RenameFamily(valve, "Ball Valve");
            Assert.Equal("Ball Valve", family.Name);
            Assert.Equal(new[] { "FamilyInstance None Shared" }, RevitModel.FamilyInstance.SetFamilyShared(valve, false));
            Assert.Equal(new[] { false }, RevitModel.FamilyInstance.IsShared(valve));
        }

        [Fact]
        public void ParameterNodesBindTransferAndRemoveSharedParameters()
        {
            var doc = NewProject();
            var source = NewPipe(doc, XYZ.Zero, XYZ.BasisX);
            var target = NewPipe(doc, XYZ.BasisX, XYZ.BasisY);
            var family = NewValveFamily(doc);
            var valve = PlaceValve(family);
            var file = SharedParameterFile();

            Assert.False(RevitModel.Parameter.LoadSharedParameterFromFile(null, file + ".missing"));
            Assert.True(RevitModel.Parameter.LoadSharedParameterFromFile(null, file));
            Assert.Equal(file, doc.Application.SharedParametersFilename);
            // true binds to instances, so every pipe gets "Flow Note"; false on the next line
            // binds "Design Flow" to the pipe type only.
            Assert.True(RevitModel.Parameter.CreateBySharedParameter(null, "Flow Note", true, new[] { "OST_PipeCurves" }));
            Assert.True(RevitModel.Parameter.CreateBySharedParameter(null, "Design Flow", false, new[] { "OST_PipeCurves" }, "PG_MECHANICAL"));
            Assert.True(source.LookupParameter("Flow Note").IsShared);
            Assert.Null(source.LookupParameter("Design Flow"));
            Assert.NotNull(doc.GetElement(source.GetTypeId()).LookupParameter("Design Flow"));
            // GetAllParameters also reports parameters of the element's type, since "Design Flow"
            // is not on the pipe itself.
            Assert.Contains("Design Flow", ParameterUtils.GetAllParameters(source).Select(p => p.Definition.Name));

            source.LookupParameter("Flow Note").Set("Cold");
            Assert.Equal(new[] { "Parameter Transfer Successful" }, RevitModel.Parameter.Transfer(source.Wrap(), target.Wrap(), "Flow Note"));
            Assert.Equal("Cold", ParameterUtils.getValue(target.LookupParameter("Flow Note")));

            Assert.Equal(new[] { "Shared Parameter Added Successfully" }, RevitModel.Parameter.AddShareParameterToFamily(valve, "Design Flow", "PG_MECHANICAL", true));
            Assert.Single(doc.Application.Documents);
            Assert.Contains("Design Flow", doc.EditFamily(family).FamilyManager.Parameters.Select(p => p.Definition.Name));
            // A second add of the same name is refused with two messages and adds nothing.
            Assert.Equal(new[] { "Parameter Name Has Created In Family", "The family already has a parameter named Design Flow" }, RevitModel.Parameter.AddShareParameterToFamily(valve, "Design Flow", "PG_MECHANICAL", true));
            var open = doc.Application.Documents.Size;
            Assert.Equal(new[] { "Remove Shared Parameter Successfully" }, RevitModel.Parameter.RemoveShareParameterToFamily(valve, "Design Flow"));
            Assert.Equal(open, doc.Application.Documents.Size);
            // "Design Flow" was the family's only parameter, so after the removal none remain.
            Assert.Empty(doc.EditFamily(family).FamilyManager.Parameters);

            var create = doc.Application.Create;
            // A non-shared project parameter, bound to an empty category set.
            doc.ParameterBindings.Insert(new Parameter(source, "Pipe Note", StorageType.String).Definition, create.NewInstanceBinding(create.NewCategorySet()), BuiltInParameterGroup.PG_TEXT);
            // "Flow Note" is shared, so this node gives null for it, while the non-shared "Pipe
            // Note" yields one entry.
            Assert.Null(RevitModel.Parameter.DeleteNonSharedProjectParam(null, "Flow Note"));
            Assert.Single(RevitModel.Parameter.DeleteNonSharedProjectParam(null, "Pipe Note"));
            // false deletes nothing; true removes every SharedParameterElement in the document.
            Assert.False(RevitModel.Parameter.DeleteSharedParameters(null, false));
            Assert.True(RevitModel.Parameter.DeleteSharedParameters(null, true));
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(SharedParameterElement)));
        }

        [Fact]
        public void SetValueStoresEachStorageTypeAndRefusesReadOnlyParametersAndNulls()
        {
            var doc = NewProject();
            var pipe = NewPipe(doc, XYZ.Zero, XYZ.BasisX);
            Func<StorageType, Parameter> parameter = storage => new Parameter(pipe, storage.ToString(), storage);

            var length = parameter(StorageType.Double);
            Assert.True(ParameterUtils.setValue(length, 2.5));
            Assert.Equal(2.5, length.AsDouble());
            var type = parameter(StorageType.ElementId);
            // An ElementId parameter takes either a numeric string or an ElementId; getValue gives
            // the id back as a string.
            Assert.True(ParameterUtils.setValue(type, "7"));
            Assert.Equal("7", ParameterUtils.getValue(type));
            Assert.True(ParameterUtils.setValue(type, new ElementId(9)));
            Assert.Equal(9, type.AsElementId().IntegerValue);
            var count = parameter(StorageType.Integer);
            Assert.True(ParameterUtils.setValue(count, 3));
            Assert.Equal("3", ParameterUtils.getValue(count));
            var text = parameter(StorageType.String);
            // The integer 12 is stored in a string parameter as the text "12".
            Assert.True(ParameterUtils.setValue(text, 12));
            Assert.Equal("12", ParameterUtils.getValue(text));
            var none = parameter(StorageType.None);
            Assert.True(ParameterUtils.setValue(none, "free"));
            Assert.Equal("free", ParameterUtils.getValue(none));

            // The last argument makes the parameter read-only, and setValue refuses it; a null
            // value is refused as well.
            Assert.False(ParameterUtils.setValue(new Parameter(pipe, "Locked", StorageType.String, true), "x"));
            Assert.False(ParameterUtils.setValue(text, null));
            Assert.Equal(string.Empty, ParameterUtils.getValue(null));
        }

        [Fact]
        public void CreateBySharedParameterRefusesUnknownCategoriesGroupsAndDefinitions()
        {
            var doc = NewProject();
            doc.Application.SharedParametersFilename = SharedParameterFile();

            // Each call has exactly one bad input, so each message names a check: category, then
            // group, then a name missing from the file.
            Assert.Equal("BuiltInCategory OST_Nothing not found.",
                Assert.Throws<Exception>(() => RevitModel.Parameter.CreateBySharedParameter(null, "Flow Note", true, new[] { "OST_Nothing" })).Message);
            Assert.Equal("BuiltInParameterGroup PG_NOTHING not found.",
                Assert.Throws<Exception>(() => RevitModel.Parameter.CreateBySharedParameter(null, "Flow Note", true, new[] { "OST_PipeCurves" }, "PG_NOTHING")).Message);
            Assert.Equal("Parameter definition for \"Pressure\" not found.",
                Assert.Throws<Exception>(() => RevitModel.Parameter.CreateBySharedParameter(null, "Pressure", true, new[] { "OST_PipeCurves" })).Message);
        }

        [Fact]
        public void TransferToAnElementWithoutTheParameterSaysSo()
        {
            var doc = NewProject();
            var source = NewPipe(doc, XYZ.Zero, XYZ.BasisX);
            // Added on this pipe alone and not bound to the category, so the target pipe has no
            // "Flow Note".
            new Parameter(source, "Flow Note", StorageType.String).Set("Cold");

            var messages = RevitModel.Parameter.Transfer(source.Wrap(), NewPipe(doc, XYZ.BasisX, XYZ.BasisY).Wrap(), "Flow Note");

            // The node's text, word for word.
            var missing = "Parameter Not Exit In Element Target, Check Again Parameter Name";
            Assert.Equal(new[] { missing }, messages);
        }
    }
}
