/*
 * Wraps Revit family instances for Dynamo: static methods take a Dynamo element, unwrap its Revit
 * FamilyInstance, and reach its type (FamilySymbol) and Family to read or change them. Queries on
 * family-level settings open the family with EditFamily and read a parameter of the family
 * document's OwnerFamily. They then either close that family document unsaved or load it back into
 * the project. Project changes run inside either Dynamo's TransactionManager or a raw Revit
 * Transaction, and calls that open a family first force any current Dynamo transaction closed.
 * Results are wrapped back into Dynamo elements with ToDSType.
 */
using System.Collections.Generic;
using Autodesk.DesignScript.Runtime;
using RevitServices.Persistence;
using DG = Autodesk.DesignScript.Geometry;
using Rdb = Autodesk.Revit.DB;
using DF = Autodesk.DesignScript.Runtime.DefaultArgumentAttribute;
using Rvt = Revit.Elements;
using RevitServices.Transactions;
using Revit.GeometryConversion;
using Revit.Elements;
using System.Linq;
using System;
using System.Reflection;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace RevitModel
{
    public class FamilyInstance
    {
        /// <summary>
        /// Private constructor keeps the class from being instantiated; every member is static.
        /// </summary>
        private FamilyInstance()
        {
        }
        public static Rvt.Element Family(Rvt.Element familyinstance)
        {
            // The as cast gives null for an element that is not a FamilyInstance, and the next
            // line then throws NullReferenceException; the family is reached through the
            // instance's type.
            Rdb.FamilyInstance element = familyinstance.InternalElement as Rdb.FamilyInstance;
            Rdb.Family family = element.Symbol.Family;
            return family.ToDSType(true);


        }
        /// <summary>
        /// Collects every FamilyInstance in the given document, or in Dynamo's current document
        /// when doc is null, and wraps each one; a document with none gives an empty list.
        /// </summary>
        public static List<Rvt.Element> GetAllFamilyInstance([DefaultArgument("null")] Rdb.Document doc, bool fresh = true)
        {
            Rdb.Document document = doc ?? DocumentManager.Instance.CurrentDBDocument;
            List<Rvt.Element> respond = new List<Rvt.Element>();
            IList<Rdb.Element> elements = new Rdb.FilteredElementCollector(document)
             .OfClass(typeof(Rdb.FamilyInstance))
             .ToElements();
            foreach (Rdb.Element element in elements)
            {
                respond.Add(element.ToDSType(true));
            }
            return respond;
        }
        /// <summary>
        /// The MultiReturn names must match the dictionary keys so that Dynamo maps each entry to
        /// an output port.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        [MultiReturn(new[] { "parameter", "definitionName" })]
        public static Dictionary<string, object> GetFamilyParameter(Rvt.Element familyinstance)
        {

            Rdb.Element element = familyinstance.InternalElement;
            Rdb.FamilyInstance FamilyInstance = (Rdb.FamilyInstance)element;


            Rdb.Family Family = FamilyInstance.Symbol.Family;
            Rdb.Document ParentDocument = familyinstance.InternalElement.Document;
            // The project's open Dynamo transaction is closed first because Revit does not allow
            // EditFamily while the project document has an open transaction.
            TransactionManager.Instance.ForceCloseTransaction();
            Rdb.Document familyDoc = ParentDocument.EditFamily(Family);
            TransactionManager.Instance.EnsureInTransaction(familyDoc);
            // OwnerFamily is the Family element inside the family document, so these are the
            // parameters of the family itself as seen in the family editor.
            Rdb.ParameterSet currentParameters = familyDoc.OwnerFamily.Parameters;
            TransactionManager.Instance.TransactionTaskDone();
            List<string> DefinitionName = new List<string>();

            // The definition names are copied out before the family is loaded back, in the order
            // the ParameterSet enumerates them.
            foreach (Rdb.Parameter item in currentParameters)
            {
                DefinitionName.Add(item.Definition.Name);
            }
            TransactionManager.Instance.ForceCloseTransaction();
            // The family document is loaded back into the project, with FamilyImportOptions
            // deciding how an already-loaded family is handled; the family document stays open
            // afterwards.
            familyDoc.LoadFamily(ParentDocument, new Revit.GeometryConversion.FamilyImportOptions());
            return new Dictionary<string, object>
            {
                { "parameter", currentParameters  },
                { "definitionName", DefinitionName }
            };
        }
        [IsVisibleInDynamoLibrary(true)]
        public static List<bool> IsShared(Rvt.Element familyinstance)
        {
            Rdb.Element element = familyinstance.InternalElement;
            Rdb.FamilyInstance FamilyInstance = (Rdb.FamilyInstance)element;
            Rdb.Family Family = FamilyInstance.Symbol.Family;
            Rdb.Document ParentDocument = familyinstance.InternalElement.Document;
            TransactionManager.Instance.ForceCloseTransaction();
            Rdb.Document familyDoc = ParentDocument.EditFamily(Family);
            TransactionManager.Instance.EnsureInTransaction(familyDoc);
            // FAMILY_SHARED is stored as an integer and is read here from the family document.
            var back = familyDoc.OwnerFamily.get_Parameter(Rdb.BuiltInParameter.FAMILY_SHARED).AsInteger();
            TransactionManager.Instance.ForceCloseTransaction();
            // Closing with false discards the family document without saving, so this query leaves
            // the project unchanged.
            familyDoc.Close(false);
            // The single result is wrapped in a list: 1 gives [true], and any other value,
            // including 0, gives [false].
            List<bool> boolean = new List<bool>();
            if (back == 1)
            {
                boolean.Add(true);
            }
            else
            {
                boolean.Add(false);
            }
            return boolean;
        }
        /// <summary>
        /// Overload for a FamilyParameter that calls the non-public instance method getParameter
        /// through reflection and reports whether the returned Parameter is shared. It throws
        /// InvalidOperationException when the method is not found, and returns false when the call
        /// yields null or something other than a Parameter.
        /// </summary>
        internal static bool IsShared(Rdb.FamilyParameter familyParameter)
        {
            MethodInfo method = familyParameter.GetType().GetMethod(
              "getParameter",
              BindingFlags.NonPublic | BindingFlags.Instance);

            if (null == method)
            {
                throw new InvalidOperationException(
                  "Could not find getParameter method");
            }
            Rdb.Parameter parameter = method.Invoke(
              familyParameter, new object[] { }) as Rdb.Parameter;
            return null != parameter && parameter.IsShared;
        }
        [IsVisibleInDynamoLibrary(true)]
        public static string OmniClassNumber(Rvt.Element familyinstance)
        {
            Rdb.Element element = familyinstance.InternalElement;
            Rdb.FamilyInstance FamilyInstance = (Rdb.FamilyInstance)element;
            Rdb.Family Family = FamilyInstance.Symbol.Family;
            Rdb.Document ParentDocument = familyinstance.InternalElement.Document;
            TransactionManager.Instance.ForceCloseTransaction();
            Rdb.Document familyDoc = ParentDocument.EditFamily(Family);
            TransactionManager.Instance.EnsureInTransaction(familyDoc);

            // OMNICLASS_CODE is read as a string from the family's own parameters, and the family
            // document is then closed unsaved.
            Rdb.Parameter parameter = familyDoc.OwnerFamily.get_Parameter(Rdb.BuiltInParameter.OMNICLASS_CODE);
            var back = parameter.AsString();
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();
            familyDoc.Close(false);
            return back;
        }
        [IsVisibleInDynamoLibrary(true)]
        public static string OmniClassTitle(Rvt.Element familyinstance)
        {
            Rdb.Element element = familyinstance.InternalElement;
            Rdb.FamilyInstance FamilyInstance = (Rdb.FamilyInstance)element;
            Rdb.Family Family = FamilyInstance.Symbol.Family;
            Rdb.Document ParentDocument = element.Document;
            TransactionManager.Instance.ForceCloseTransaction();
            Rdb.Document familyDoc = ParentDocument.EditFamily(Family);
            TransactionManager.Instance.EnsureInTransaction(familyDoc);

            // Same steps as OmniClassNumber, but this reads OMNICLASS_DESCRIPTION.
            Rdb.Parameter parameter = familyDoc.OwnerFamily.get_Parameter(Rdb.BuiltInParameter.OMNICLASS_DESCRIPTION);
            var back = parameter.AsString();
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();
            familyDoc.Close(false);
            return back;
        }
        [IsVisibleInDynamoLibrary(true)]
        public static string PartType(Rvt.Element familyinstance)
        {
            Rdb.Element element = familyinstance.InternalElement;
            Rdb.FamilyInstance FamilyInstance = (Rdb.FamilyInstance)element;
            Rdb.Family Family = FamilyInstance.Symbol.Family;
            Rdb.Document ParentDocument = element.Document;
            TransactionManager.Instance.ForceCloseTransaction();
            Rdb.Document familyDoc = ParentDocument.EditFamily(Family);
            TransactionManager.Instance.EnsureInTransaction(familyDoc);

            // FAMILY_CONTENT_PART_TYPE is read with AsValueString, which gives the display text of
            // the value rather than its stored integer.
            Rdb.Parameter parameter = familyDoc.OwnerFamily.get_Parameter(Rdb.BuiltInParameter.FAMILY_CONTENT_PART_TYPE);


            var back = parameter.AsValueString();
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();
            familyDoc.Close(false);
            return back;
        }
        /// <summary>
        /// Sets or clears the family's shared flag in the family editor, then loads the family back
        /// into the project and closes the family document; it returns one status message.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        public static List<string> SetFamilyShared(Rvt.Element familyinstance, bool setShared)
        {
            Rdb.Element element = familyinstance.InternalElement;
            Rdb.FamilyInstance FamilyInstance = (Rdb.FamilyInstance)element;
            Rdb.FamilySymbol FamilySymbol = FamilyInstance.Symbol;

            Rdb.Family Family = FamilyInstance.Symbol.Family;
            Rdb.Document ParentDocument = element.Document;
            TransactionManager.Instance.ForceCloseTransaction();
            Rdb.Document familyDoc = ParentDocument.EditFamily(Family);
            TransactionManager.Instance.EnsureInTransaction(familyDoc);
            List<string> back = new List<string>();
            try
            {
                if (setShared)
                {
                    var Shared = familyDoc.OwnerFamily.get_Parameter(Rdb.BuiltInParameter.FAMILY_SHARED);
                    Shared.Set(1);
                    back.Add("FamilyInstance Is Shared");
                }
                else
                {
                    // When clearing the flag, the instance's type is first duplicated in the
                    // project under the family's name, inside its own Transaction. Starting that
                    // transaction works because the project's Dynamo transaction was closed above.
                    // For a family named Door the new type is named Door, and Duplicate throws if
                    // that type name is already taken.
                    using (Rdb.Transaction tx = new Rdb.Transaction(ParentDocument))
                    {
                        tx.Start("duplicate");
                        FamilySymbol.Duplicate(Family.Name);
                        tx.Commit();
                    }
                    var Shared = familyDoc.OwnerFamily.get_Parameter(Rdb.BuiltInParameter.FAMILY_SHARED);
                    Shared.Set(0);
                    back.Add("FamilyInstance None Shared");
                }
            }
            catch (Exception)
            {

                // Each branch adds its success message last, so an exception in either branch
                // leaves only this failure message; the family is still loaded back and closed
                // below.
                back.Add("Can't Set family");
            }
            // The family document's transaction is committed and closed so that the changed flag
            // is part of what LoadFamily copies back into the project.
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();
            familyDoc.LoadFamily(ParentDocument, new Revit.GeometryConversion.FamilyImportOptions());
            familyDoc.Close(false);

            return back;
        }
        /// <summary>
        /// Copies the instance's type under nameType inside a Dynamo-managed transaction and
        /// returns the new type wrapped for Dynamo; the instance keeps its old type.
        /// </summary>
        public static Rvt.Element DuplicateFamilyType(Rvt.Element familyinstance, string nameType)
        {
            Rdb.Element element = familyinstance.InternalElement;
            Rdb.FamilyInstance FamilyInstance = (Rdb.FamilyInstance)element;
            Rdb.FamilySymbol FamilySymbol = FamilyInstance.Symbol;
            Rdb.Document ParentDocument = element.Document;
            TransactionManager.Instance.EnsureInTransaction(ParentDocument);
            var duplicate = FamilySymbol.Duplicate(nameType);
            TransactionManager.Instance.TransactionTaskDone();
            return duplicate.ToDSType(true);
        }
        [IsVisibleInDynamoLibrary(true)]

        public static List<string> DeleteFamilyType(Rvt.Element familyinstance, string nameType)
        {
            Rdb.Element element = familyinstance.InternalElement;
            Rdb.Document doc = element.Document;
            Rdb.FamilyInstance FamilyInstance = element as Rdb.FamilyInstance;
            Rdb.Family Family = FamilyInstance.Symbol.Family;
            List<string> back = new List<string>();
            // This uses its own Revit Transaction instead of TransactionManager, so no other
            // transaction may be open on the document when it runs.
            using (Rdb.Transaction tx = new Rdb.Transaction(doc))
            {
                tx.Start("change");
                var symbolIds = Family.GetFamilySymbolIds();
                foreach (var item in symbolIds)
                {
                    Rdb.Element symbol = doc.GetElement(item);
                    // The match is exact and case-sensitive, and every type of the family with
                    // that name is deleted; when nothing matches, the returned list is empty.
                    if (symbol.Name.Equals(nameType))
                    {
                        // The message is built before Delete, while the element can still be read.
                        back.Add("Deleted FamilyType " + symbol.Name);

                        doc.Delete(symbol.Id);

                    }
                }
                tx.Commit();
            }
            return back;
        }
        public static List<string> RenameFamilyType(Rvt.Element familyinstance, string oldName, string newName)
        {
            Rdb.Element element = familyinstance.InternalElement;
            Rdb.Document doc = element.Document;
            Rdb.FamilyInstance FamilyInstance = element as Rdb.FamilyInstance;
            Rdb.Family Family = FamilyInstance.Symbol.Family;
            List<string> back = new List<string>();
            using (Rdb.Transaction tx = new Rdb.Transaction(doc))
            {
                tx.Start("change");
                var symbolIds = Family.GetFamilySymbolIds();
                foreach (var item in symbolIds)
                {
                    Rdb.Element symbol = doc.GetElement(item);
                    // Every type of the family whose name equals oldName exactly gets newName, and
                    // one "Renamed" entry is added for each rename.
                    if (symbol.Name.Equals(oldName))
                    {
                        symbol.Name = newName;
                        back.Add("Renamed");

                    }

                }
                tx.Commit();
            }

            return back;
        }
        /// <summary>
        /// Renames the instance's family in its own transaction; the returned list is always empty.
        /// </summary>
        public static List<string> RenameFamily(Rvt.Element familyinstance, string newName)
        {
            Rdb.Element element = familyinstance.InternalElement;
            Rdb.Document doc = element.Document;
            Rdb.FamilyInstance FamilyInstance = element as Rdb.FamilyInstance;
            Rdb.Family Family = FamilyInstance.Symbol.Family;
            List<string> back = new List<string>();
            using (Rdb.Transaction tx = new Rdb.Transaction(doc))
            {
                tx.Start("change");
                Family.Name = newName;
                tx.Commit();
            }

            return back;
        }
        public static string ChangefamilyType(Rvt.Element familyinstance, string typeName)
        {
            Rdb.Element element = familyinstance.InternalElement;
            Rdb.Document doc = element.Document;
            Rdb.FamilyInstance FamilyInstances = (Rdb.FamilyInstance)familyinstance.InternalElement;

            TransactionManager.Instance.EnsureInTransaction(doc);

            Rdb.FamilySymbol FamilySymbol = FamilyInstances.Symbol;
            // GetSimilarTypes gives the types this instance may be switched to, and each one whose
            // name equals typeName is applied with ChangeTypeId. The method returns null in every
            // case.
            ICollection<Rdb.ElementId> similarTypeIds = FamilySymbol.GetSimilarTypes();
            foreach (Rdb.ElementId typeId in similarTypeIds)
            {
                Rdb.Element el = doc.GetElement(typeId);
                if (el.Name.Equals(typeName))
                {
                    element.ChangeTypeId(el.Id);
                }
            }
            TransactionManager.Instance.TransactionTaskDone();
            return null;
        }
        [IsVisibleInDynamoLibrary(true)]
        public static IEnumerable<Rvt.Element> FamilyInstanceByName([DF("null")] Rdb.Document doc, string Name)
        {
            Rdb.Document document = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var instances = new Rdb.FilteredElementCollector(document)
                .OfClass(typeof(Rdb.FamilyInstance))
                .Where(x => x.Name == Name);
            return instances.Select(x => x.ToDSType(true));
        }
        public static IEnumerable<Rvt.Element> GetInstancesBySymbol(Rdb.FamilySymbol FamilySymbol)
        {
            Rdb.Document document = FamilySymbol.Document;

            // ToList fixes the set of matching instances at call time, while wrapping into Dynamo
            // elements still happens lazily on enumeration.
            var instances = new Rdb.FilteredElementCollector(document).OfClass(typeof(Rdb.FamilyInstance))
                    .Cast<Rdb.FamilyInstance>()
                    .Where(fi => fi.Symbol.Id == FamilySymbol.Id).ToList();


            return instances.Select(x => x.ToDSType(true));
        }
        public static DG.Point PointReference(Rvt.Element familyinstance)
        {
            Rdb.FamilyInstance element = familyinstance.InternalElement as Rdb.FamilyInstance;
            // ComputeReferences makes the geometry carry references and IncludeNonVisibleObjects
            // keeps invisible points; the first top-level Point of the instance geometry is used,
            // and null is returned if there is none.
            var options = new Rdb.Options() { ComputeReferences = true, IncludeNonVisibleObjects = true };
            var point = element.get_Geometry(options).OfType<Rdb.Point>().FirstOrDefault();
            if (point == null) return null;
            return point.Coord.ToPoint();

        }
        public static Rdb.Reference Reference(Rvt.Element Familyinstance)
        {
            Rdb.FamilyInstance element = Familyinstance.InternalElement as Rdb.FamilyInstance;
            // Same lookup as PointReference, but this returns the point's Reference, which
            // ComputeReferences makes available; it is null when there is no top-level Point.
            var options = new Rdb.Options() { ComputeReferences = true, IncludeNonVisibleObjects = true };
            var point = element.get_Geometry(options).OfType<Rdb.Point>().FirstOrDefault();
            if (point == null) return null;
            return point.Reference;

        }
        public static Rvt.Element FamilyInstanceByPoint([DF("null")] Rdb.Document doc, DG.Point point, Rvt.FamilyType familyType)
        {
            // The document comes from the family type's element, so the instance is placed in the
            // document that owns that type.
            Rdb.Document document = familyType.InternalElement.Document;
            Rdb.FamilySymbol famSymbol = (Rdb.FamilySymbol)familyType.InternalElement;
            TransactionManager.Instance.EnsureInTransaction(document);
            // Revit can place a symbol only once it is active, and Regenerate updates the document
            // after activation and before placement.
            if (!famSymbol.IsActive)
            {
                famSymbol.Activate();
                document.Regenerate();
            }

            // Places a non-structural instance at the given point after converting it to a Revit
            // XYZ.
            var instance = document.Create.NewFamilyInstance(point.ToXyz(), famSymbol, Rdb.Structure.StructuralType.NonStructural);

            TransactionManager.Instance.TransactionTaskDone();
            return instance.ToDSType(true);
        }
    }
}
