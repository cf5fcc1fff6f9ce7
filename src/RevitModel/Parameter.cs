/*
 * Static helpers that manage parameters in a Revit document from Dynamo nodes. They can bind
 * shared-parameter definitions to categories, load a shared parameter file, add or remove a shared
 * parameter inside a family and reload that family, copy one parameter value between two elements,
 * and delete shared or project parameter elements. Document-level edits resolve a null doc to the
 * current Dynamo document and run between TransactionManager.EnsureInTransaction and
 * TransactionTaskDone. The family methods instead force-close the open transaction before
 * EditFamily, edit the family document in its own transaction, reload it into the project with
 * LoadFamily, and then close the family document unsaved. Definitions are looked up by name in the
 * application's currently open shared parameter file, so LoadSharedParameterFromFile changes what
 * later calls find.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using RevitServices.Persistence;
using RevitServices.Transactions;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.Creation;
using Autodesk.DesignScript.Runtime;
using DynaMEP.Lib;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Binding = Autodesk.Revit.DB.Binding;
using Document = Autodesk.Revit.DB.Document;

namespace RevitModel
{
    public static class Parameter
    {                          
        /// <summary>
        /// Binds a shared-parameter definition to the given categories as an instance or type
        /// parameter and returns the result of ParameterBindings.Insert. Category and group strings
        /// must be enum member names, e.g. "OST_Walls" and "PG_TEXT". An unknown name throws before
        /// any transaction is opened.
        /// </summary>
        public static bool CreateBySharedParameter([DefaultArgument("null")] Document doc,
           string parameterName, bool instance, string[] categories, string parameterGroup = "PG_TEXT")
        {
            var revitDoc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var map = revitDoc.ParameterBindings;
            // Null when the application has no shared parameter file open, in which case nothing
            // in the document is touched.
            var openFile = revitDoc.Application.OpenSharedParameterFile();
            if (openFile == null)
                throw new Exception("Please Insert File Share Parameter");

            var categorySet = revitDoc.Application.Create.NewCategorySet();
            foreach (var category in categories)
            {
                BuiltInCategory builtInCategory;
                if (!Enum.TryParse(category, out builtInCategory))
                    throw new Exception("BuiltInCategory " + category + " not found.");
                // get_Item turns the enum value into the document's Category object, which is what
                // the category set holds.
                categorySet.Insert(revitDoc.Settings.Categories.get_Item(builtInCategory));
            }

            BuiltInParameterGroup builtInParameterGroup;
            if (!Enum.TryParse(parameterGroup, out builtInParameterGroup))
                throw new Exception("BuiltInParameterGroup " + parameterGroup + " not found.");

            Binding binding;
            // An instance binding puts the parameter on each element of the categories, and a type
            // binding puts it on their types.
            if (instance)
            {
                binding = revitDoc.Application.Create.NewInstanceBinding(categorySet);
            }
            else
            {
                binding = revitDoc.Application.Create.NewTypeBinding(categorySet);
            }

            // The transaction is opened before the definition lookup, so the failure branch below
            // must end the task itself.
            TransactionManager.Instance.EnsureInTransaction(revitDoc);

            var definition = FindDefinitionByName(parameterName, openFile);
            if (definition == null)
            {
                // Ends the transaction task before throwing so a missing definition does not leave
                // it pending.
                TransactionManager.Instance.TransactionTaskDone();
                throw new Exception("Parameter definition for \""+ parameterName + "\" not found.");
            }

            // Insert returns false instead of throwing when the insertion fails, such as when the
            // definition is already bound. The task is ended in both cases.
            var result = map.Insert(definition, binding, builtInParameterGroup);
            TransactionManager.Instance.TransactionTaskDone();
            return result;
        }

        /// <summary>
        /// Searches group by group and returns the first definition whose name matches exactly,
        /// using ordinal, case-sensitive string.Equals, or null if none matches. If two groups hold
        /// the same name, the earlier group wins.
        /// </summary>
        private static Definition FindDefinitionByName(string name, DefinitionFile df)
        {
            foreach (DefinitionGroup dg in df.Groups)
            {
                foreach (Definition d in dg.Definitions)
                {
                    if (d.Name.Equals(name))
                    {
                        return d;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Copies each writable parameter of the source onto the destination parameter with the
        /// same Definition, choosing the Set overload by storage type. Parameters whose storage
        /// type matches no case, such as StorageType.None, are left alone.
        /// </summary>
        private static void TransferParameters(Autodesk.Revit.DB.Element SourceElement, Autodesk.Revit.DB.Element DestinationElement)
        {
            var sourceParams = SourceElement.Parameters;
            foreach (Autodesk.Revit.DB.Parameter sourceParam in sourceParams)
            {
                // Read-only parameters cannot be set, so they are skipped.
                if (sourceParam.IsReadOnly == true)
                    continue;
                var definition = sourceParam.Definition;
                var destParam = DestinationElement.get_Parameter(definition);
                var sourceParamST = sourceParam.StorageType;
                switch (sourceParamST)
                {
                    case StorageType.Double:
                        destParam.Set(sourceParam.AsDouble());
                        break;
                    case StorageType.ElementId:
                        destParam.Set(sourceParam.AsElementId());
                        break;
                    case StorageType.Integer:
                        destParam.Set(sourceParam.AsInteger());
                        break;
                    case StorageType.String:
                        destParam.Set(sourceParam.AsString());
                        break;
                }

            }
        }
        /// <summary>
        /// Points the application at filePath as its shared parameter file and reports whether the
        /// file opened. A path that does not exist returns false before the current setting is
        /// changed. The setting is application-wide, so it stays in effect for later calls such as
        /// CreateBySharedParameter.
        /// </summary>
        public static bool LoadSharedParameterFromFile(
         [DefaultArgument("null")] Document doc,
         string filePath)
        {
            // The application always comes from the current UI session; doc only chooses which
            // document's transaction is opened around the open call.
            UIApplication uiapp = DocumentManager.Instance.CurrentUIApplication;
            Application app = uiapp.Application;

            if (!File.Exists(filePath))
                return false;
            app.SharedParametersFilename = filePath;
            try
            {
                var revitDoc = doc ?? DocumentManager.Instance.CurrentDBDocument;
                TransactionManager.Instance.EnsureInTransaction(revitDoc);
                DefinitionFile sharedParameterFile = app.OpenSharedParameterFile();
                TransactionManager.Instance.TransactionTaskDone();
                if (sharedParameterFile != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                throw;
            }


        }
        /// <summary>
        /// Adds the named shared parameter to the family of element, reloads that family into the
        /// element's project, and returns status messages. element may be a FamilyInstance, whose
        /// symbol's family is edited, or a Family itself. A name already in the family only adds a
        /// message; the add is still attempted, and its exception text goes into the list.
        /// </summary>
        public static List<string> AddShareParameterToFamily(Revit.Elements.Element element,
           string parameterName,
           string builtinParameterGroup,
           bool instance)
        {
            Document doc = element.InternalElement.Document;

            UIApplication uiapp = DocumentManager.Instance.CurrentUIApplication;
            Application app = uiapp.Application;
            DefinitionFile openFile = app.OpenSharedParameterFile();
            var message = new List<string>();

            if (openFile == null)
            {
                throw new ArgumentNullException("Please Insert File Share Parameter");
            }

            Document familyDoc = null;
            Family family = null;
            // The cast to FamilyInstance throws for any other element, and the catch then treats
            // the element as a Family. Any other type throws from that cast out of the method.
            try
            {
                var familyInstance = (Autodesk.Revit.DB.FamilyInstance)element.InternalElement;
                family = familyInstance.Symbol.Family;
                // EditFamily cannot run while the project is inside a transaction, so the pending
                // task is ended and any open transaction is forced closed first.
                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();
                familyDoc = doc.EditFamily(family);
            }
            catch (Exception ex)
            {
                family = (Family)element.InternalElement;
                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();
                familyDoc = doc.EditFamily(family);
            }
            

            var manager = familyDoc.FamilyManager;


            // A matching name only records a message here; it does not stop the add below.
            foreach (FamilyParameter para in manager.Parameters)
            {
                var familyParaDef = para.Definition.Name;

                if (parameterName == familyParaDef)
                {
                    message.Add("Parameter Name Has Created In Family");
                }
            }


            TransactionManager.Instance.EnsureInTransaction(familyDoc);
            try
            {
                foreach (DefinitionGroup dg in openFile.Groups)
                {
                    foreach (ExternalDefinition ed in dg.Definitions)
                    {
                        if (ed.Name == parameterName)
                        {
                            // builtinParameterGroup must be a BuiltInParameterGroup member name
                            // such as "PG_DATA". Otherwise Enum.Parse throws and the catch records
                            // its message.
                            BuiltInParameterGroup group = (BuiltInParameterGroup)Enum.Parse(typeof(BuiltInParameterGroup), builtinParameterGroup);
                            familyDoc.FamilyManager.AddParameter(ed, group, instance);

                            //Reload Family
                            TransactionManager.Instance.ForceCloseTransaction();
                            // Loading back into doc replaces the project's copy of the family so
                            // its instances gain the new parameter. The family transaction is
                            // closed just above because LoadFamily runs outside it.
                            familyDoc.LoadFamily(doc, new FamilyOptions());
                            message.Add("Shared Parameter Added Successfully");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message.Add(ex.Message);

            }
            // Runs on both success and failure. The family document is closed without saving, so
            // its changes reach the project only through LoadFamily.
            TransactionManager.Instance.ForceCloseTransaction();
            familyDoc.Close(false);

            return message;




        }

        /// <summary>
        /// Copies the value of parameterName from elementsource to elementtarget inside a
        /// transaction of its own and returns a one-entry message list. For example, if the target
        /// lacks the parameter, the list holds the "Not Exit In Element Target" text and nothing is
        /// written.
        /// </summary>
        public static List<string> Transfer(Revit.Elements.Element elementsource,
            Revit.Elements.Element elementtarget,
            string parameterName)
        {
            // The source's document is used unless it is null. A single transaction is started on
            // it, so both elements are expected to be in that document.
            var doc = elementsource.InternalElement.Document ?? elementtarget.InternalElement.Document;

            var message = "Can't Set Transfer Parameter Element";
            var transfer = "Parameter Transfer Successful";
            var list = new List<string>();

            var inputsource = elementsource.InternalElement;
            var inputtarget = elementtarget.InternalElement;
            try
            {
                var sourceParam = inputsource.LookupParameter(parameterName);
                // The value is read through ParameterUtils before the existence checks and written
                // back with ParameterUtils.setValue below.
                var current = ParameterUtils.getValue(sourceParam);

                var sourceHasParameter = Element.ParameterExits(doc, elementsource, parameterName);
                var targetHasParameter = Element.ParameterExits(doc, elementtarget, parameterName);

                if (sourceHasParameter == false)
                {
                    message = "Parameter Not Exit In Element Source, Check Again Parameter Name";
                    list.Add(message);
                    return list;
                    
                }
                if(targetHasParameter == false)
                {
                    message = "Parameter Not Exit In Element Target, Check Again Parameter Name";
                    list.Add(message);
                    return list;
                }

                var targetParam = inputtarget.LookupParameter(parameterName);
                
                // A Transaction cannot start while the Dynamo-managed one is still open, so that
                // one is force-closed first.
                TransactionManager.Instance.ForceCloseTransaction();

                using (Transaction tx = new Transaction(doc))
                {
                    tx.Start("Transfer");
                    ParameterUtils.setValue(targetParam, current);
                    list.Add(transfer);
                    tx.Commit();
                }

            }
            catch (Exception ex)
            {
                // Any exception reports message, which still holds its initial text here because
                // only the early-return branches above change it.
                list.Add(message);
            }


            return list;



        }

        /// <summary>
        /// Removes the family parameter named parameterName from element's family and reloads the
        /// family into the project. The removal only happens when that name also exists in the
        /// currently open shared parameter file. If no shared definition matches, the list comes
        /// back empty and the family is closed without a reload.
        /// </summary>
        public static List<string> RemoveShareParameterToFamily(Revit.Elements.Element element,
           string parameterName)
        {
            Document doc = element.InternalElement.Document;
            UIApplication uiapp = DocumentManager.Instance.CurrentUIApplication;
            Application app = uiapp.Application;
            var message = new List<string>();



            Document familyDoc = null;
            Family family = null;

            var input = element.InternalElement;
            try
            {
                // as yields null when the element is a Family, so fi.Symbol throws and the catch
                // edits the element as a Family.
                Autodesk.Revit.DB.FamilyInstance fi = doc.GetElement(input.Id) as Autodesk.Revit.DB.FamilyInstance;

                family = fi.Symbol.Family;

                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();
                
                familyDoc = doc.EditFamily(family);
            }
            catch (Exception ex)
            {
                family = (Family)element.InternalElement;

                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();

                familyDoc = doc.EditFamily(family);
            }



            TransactionManager.Instance.EnsureInTransaction(familyDoc);
            try
            {

                // With no shared parameter file open, openFile is null and the loop below throws.
                // The rethrow reaches the outer catch, which reports the missing file.
                DefinitionFile openFile = app.OpenSharedParameterFile();
                try
                {
                    foreach (DefinitionGroup dg in openFile.Groups)
                    {
                        foreach (ExternalDefinition ed in dg.Definitions)
                        {
                            if (ed.Name == parameterName)
                            {
                                var paramSet = familyDoc.FamilyManager.Parameters;
                                foreach (FamilyParameter p in paramSet)
                                {
                                    if (p.Definition.Name == parameterName)
                                    {
                                        familyDoc.FamilyManager.RemoveParameter(p);

                                    }

                                }
                                // The family transaction is closed before LoadFamily, as in
                                // AddShareParameterToFamily. This runs once for each matching
                                // shared definition.
                                TransactionManager.Instance.ForceCloseTransaction();
                                familyDoc.LoadFamily(doc, new FamilyOptions());
                                message.Add("Remove Shared Parameter Successfully");


                            }
                        }
                    }
                }
                catch (Exception ex)
                {                 
                    throw;
                }
            }
            catch (Exception ex)
            {
                message.Add("File Path Share Parameter Not Exit, Please Check Again");
            }
            // Runs on every path so the family document is closed unsaved after any reload.
            TransactionManager.Instance.ForceCloseTransaction();
            familyDoc.Close(false);




            return message;
        }


        /// <summary>
        /// When run is true, deletes every SharedParameterElement in the document and returns true.
        /// When run is false, it does nothing and returns false, so a Dynamo boolean input can gate
        /// the deletion.
        /// </summary>
        public static bool DeleteSharedParameters([DefaultArgument("null")]Document doc, bool run)
        {
            if (run == true)
            {
                var revitDoc = doc ?? DocumentManager.Instance.CurrentDBDocument;
                TransactionManager.Instance.EnsureInTransaction(revitDoc);
                var parameterCollector = new FilteredElementCollector(revitDoc);
                ICollection<ElementId> collection = parameterCollector.OfClass(typeof(SharedParameterElement)).ToElementIds();


                revitDoc.Delete(collection);
                TransactionManager.Instance.TransactionTaskDone();
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Deletes the first non-shared ParameterElement whose definition name equals
        /// parametername. It returns the ids that Revit deleted along with it, or null when no
        /// parameter matches. The transaction task is ended on both paths.
        /// </summary>
        public static ICollection<ElementId> DeleteNonSharedProjectParam([DefaultArgument("null")]Document doc, string parametername)
        {
            var revitDoc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(revitDoc);
            // SharedParameterElement derives from ParameterElement, so the Where leaves only
            // project parameters that are not shared.
            var projectParameter = new FilteredElementCollector(revitDoc)
                  .WhereElementIsNotElementType()
                  .OfClass(typeof(ParameterElement))
                  .Cast<ParameterElement>()
                  .Where(e => !(e is SharedParameterElement))
                  .FirstOrDefault(e => e.GetDefinition().Name.Equals(parametername));



            if (projectParameter != null)
            {
                var deleted = revitDoc.Delete(projectParameter.Id);
                TransactionManager.Instance.TransactionTaskDone();
                return deleted;
            }
            else
            {
                TransactionManager.Instance.TransactionTaskDone();
                return null;
            }

        }


    }
}
