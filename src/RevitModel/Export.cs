/*
 * Exports Revit content to exchange formats (fabrication PCF, DWG, FBX, Navisworks NWC, IFC and
 * schedule CSV), each through its own static method that takes the document from a passed element
 * or, for NWC and IFC, can fall back to the active document. PCF and DWG run inside the Dynamo
 * TransactionManager's transaction. NWC instead force-closes that transaction and drives its own
 * Transaction to create, then delete, a temporary isometric view. Failures surface differently per
 * method: rethrown, turned into false, or into null. A family-load options class that accepts
 * found families and overwrites their parameters sits alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.DesignScript.Runtime;
using RevitServices.Persistence;
using RevitServices.Transactions;

namespace RevitModel
{
   
    public static class Export
    {
        [IsVisibleInDynamoLibrary(true)]
        public static string ExportPCF([DefaultArgument("null")] Document doc, Revit.Elements.Element elementFab, string folder,  string name)
        {
       
         
            // The document comes from the fabrication element itself. The path joins folder, a
            // backslash, name and .PCF, so folder C:\Out and name Duct1 give C:\Out\Duct1.PCF.
            Document docu = elementFab.InternalElement.Document;
            List<ElementId> elementIds = new List<ElementId>() { elementFab.InternalElement.Id };
            
            try
            {
                TransactionManager.Instance.EnsureInTransaction(docu);
                FabricationUtils.ExportToPCF(docu,
                elementIds, folder + "\\" + name + ".PCF");
                TransactionManager.Instance.TransactionTaskDone();
                return "Exported to" + folder;
            }
            catch (Exception ex)
            {
                // TransactionTaskDone also runs on failure so the transaction opened above is
                // closed before the error is rethrown as an ArgumentException carrying the
                // original as its inner exception.
                TransactionManager.Instance.TransactionTaskDone();

                throw new ArgumentException("Can't export element, please select element Fabrication", ex);
            }
            
                    
        }
        /// <summary>
        /// Exports one view to DWG with merged views and the R2018 file format, and returns the
        /// path the file is expected at.
        /// </summary>
        public static string ExportDWG(string Directory, string filename, Revit.Elements.Element view)
        {
            Document doc = view.InternalElement.Document;
            ICollection<ElementId> collectionIds =  new List<ElementId>() { view.InternalElement.Id };
            DWGExportOptions option = new DWGExportOptions();
            option.MergedViews = true;
            option.FileVersion = ACADVersion.R2018;
            
            try
            {
                TransactionManager.Instance.EnsureInTransaction(doc);
                doc.Export(Directory, filename, collectionIds, option);
                TransactionManager.Instance.TransactionTaskDone();
                
                // The path is built, not read back: .dwg is appended only when the filename lacks
                // it (case-insensitive), so plan gives Directory\plan.dwg while Plan.DWG stays as
                // given.
                return Path.Combine(Directory, filename.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase) ? filename : filename + ".dwg");
            }
             
            catch (Exception e)
            {

                // Only the message is carried over; the original exception type and stack trace
                // are not kept.
                throw new Exception(e.Message);
            }

        }
        /// <summary>
        /// Casts the element to View3D, so any other kind of view throws InvalidCastException; no
        /// transaction is opened and export errors propagate to the caller.
        /// </summary>
        public static string ExportViewToFBX(string Directory, string filename, Revit.Elements.Element View3DExport)
        {
            Document document = View3DExport.InternalElement.Document;
            ViewSet viewSet = new ViewSet();
            viewSet.Insert((Autodesk.Revit.DB.View3D)View3DExport.InternalElement);
            FBXExportOptions option = new FBXExportOptions();
            document.Export(Directory, filename, viewSet, option);
            // Same extension rule as DWG: .fbx is added only when the filename does not already
            // end with it.
            return Path.Combine(Directory, filename.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase) ? filename : filename + ".fbx");
        }


        /// <summary>
        /// NavisCoordinates is parsed as an integer and cast to the coordinates enum, so
        /// non-numeric text throws FormatException before any view is created.
        /// </summary>
        public static bool ExportNWC(string folder, string name = "NWC_Export", bool exportLinks = false,
        bool ExportElementIds = true, string NavisCoordinates = "1", bool ExportUrls = false, Revit.Elements.Element view3D=null)
        {
            Document doc = view3D != null ? view3D.InternalElement.Document : DocumentManager.Instance.CurrentDBDocument;
            NavisworksExportOptions navisworksExportOptions = new NavisworksExportOptions
            {
                ExportLinks = exportLinks,
                ConvertElementProperties = false,
                FindMissingMaterials = true,
                ExportRoomAsAttribute = false,
                ExportElementIds = ExportElementIds,
                ExportUrls = ExportUrls,
                ExportRoomGeometry = false,
                Coordinates = (NavisworksCoordinates)int.Parse(NavisCoordinates)

            };
            // Picks the first 3D view family type; the temporary isometric view is created from it
            // even when view3D is supplied.
            var viewFamilyType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().FirstOrDefault(x => ViewFamily.ThreeDimensional == x.ViewFamily);
            // Dynamo's open transaction is force-closed so a plain Revit Transaction can be
            // started on the same document.
            TransactionManager.Instance.ForceCloseTransaction();
            Transaction transaction = new Transaction(doc, "Create View");
            transaction.Start();
            var view = View3D.CreateIsometric(doc, viewFamilyType.Id);

            var phaseFilters = new FilteredElementCollector(doc).OfClass(typeof(PhaseFilter)).Cast<PhaseFilter>().ToList();
            foreach (var phaseFilter in phaseFilters)
            {
                // Every phase filter named None is applied in turn, so the last match wins; with
                // no match the view keeps its default phase filter.
                if (phaseFilter.Name == "None")
                {
                    view.get_Parameter(BuiltInParameter.VIEW_PHASE_FILTER).Set(phaseFilter.Id);
                }
            }

            if (view3D == null) { navisworksExportOptions.ViewId = view.Id; }
            else { navisworksExportOptions.ViewId = view3D.InternalElement.Id; }
            
            // Committed before exporting so the export runs outside a transaction; the same
            // Transaction object is restarted afterwards to delete the temporary view.
            transaction.Commit();
            try
            {
                doc.Export(folder, name, navisworksExportOptions);
                
                transaction.Start();
                doc.Delete(view.Id);
                transaction.Commit();
                // The dialog appears only on success; the failure path deletes the view too but
                // returns false without any message.
                TaskDialog.Show("Warning", "Exported To" + folder, TaskDialogCommonButtons.Ok);
                return true;
            }
            catch(Exception)
            {
                transaction.Start();
                doc.Delete(view.Id);
                transaction.Commit();
                return false;
            }

        }
        /// <summary>
        /// Version strings are compared upper-cased against a fixed list; null becomes DEFAULT, and
        /// an unrecognized string leaves FileVersion at the value IFCExportOptions starts with.
        /// </summary>
        public static bool ExportIFC([DefaultArgument("null")] Document doc, string folder, string name, string fileVersion)
        {
            // check document is not null -> if is null take current document
            Document document = doc ?? DocumentManager.Instance.CurrentDBDocument;

            IFCExportOptions ifcOptions = new IFCExportOptions();
            
            
            fileVersion = fileVersion ?? "DEFAULT";
            if(fileVersion == null || fileVersion.ToUpper() == "DEFAULT") { ifcOptions.FileVersion = IFCVersion.Default; }
            if(fileVersion.ToUpper() == "IFC2X2") { ifcOptions.FileVersion = IFCVersion.IFC2x2; }
            if(fileVersion.ToUpper() == "IFC2X3") { ifcOptions.FileVersion = IFCVersion.IFC2x3; }
            if(fileVersion.ToUpper() == "IFC2X3BFM") { ifcOptions.FileVersion = IFCVersion.IFC2x3BFM; }
            if(fileVersion.ToUpper() == "IFC2X3CV2") { ifcOptions.FileVersion = IFCVersion.IFC2x3CV2; }
            if(fileVersion.ToUpper() == "IFC4") { ifcOptions.FileVersion = IFCVersion.IFC4; }
            if(fileVersion.ToUpper() == "IFC4DTV") { ifcOptions.FileVersion = IFCVersion.IFC4DTV; }
            if(fileVersion.ToUpper() == "IFC2X3FM") { ifcOptions.FileVersion = IFCVersion.IFC2x3FM; }
            if(fileVersion.ToUpper() == "IFC4RV") { ifcOptions.FileVersion = IFCVersion.IFC4RV; }
            if(fileVersion.ToUpper() == "IFCBCA") { ifcOptions.FileVersion = IFCVersion.IFCBCA; }
            if(fileVersion.ToUpper() == "IFCCOBIE") { ifcOptions.FileVersion = IFCVersion.IFCCOBIE; }

            
            // Any export exception is swallowed and reported as false.
            try
            {
                document.Export(folder, name, ifcOptions);
                return true;
            }
            catch
            {
                return false; 
            }
        }

        /// <summary>
        /// Without a directory, the file goes to the user's Personal folder; the file name is the
        /// schedule name with invalid characters stripped, plus .csv.
        /// </summary>
        public static string ScheduleToCsv(Revit.Elements.Element schedule, [DefaultArgument(null)] string PathDirectory)
        {
            // first verify PathDirectory
            string path = PathDirectory == null ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : PathDirectory;
            
            // cast Element to ViewSchedule
            try
            {
                // as yields null for an element that is not a schedule, so the Name access below
                // throws and the catch returns null.
                ViewSchedule scheduleExport = schedule.InternalElement as ViewSchedule;
                // export schedule without title for csv
                ViewScheduleExportOptions options = new ViewScheduleExportOptions()
                {
                  ColumnHeaders = ExportColumnHeaders.MultipleRows,
                  Title = false,
                  FieldDelimiter = ",",
                };
                // verify path to save File
                // Remove invalid file name characters
                string name = Path.Combine(path, RemoveInvalidCharacters(scheduleExport.Name) + ".csv");
                // Export schedule to CSV
               
                scheduleExport.Export(path, Path.GetFileName(name), options);
                
                // Return the path of the generated CSV
                return name;
            }
            catch (Exception)
            {
                return null;
            }
           
        }
        
        /// <summary>
        /// Strips each character invalid in either a file name or a path, so a name such as
        /// A/B:Schedule becomes ABSchedule.
        /// </summary>
        private static string RemoveInvalidCharacters(string name)
        {

            string returnedstring = name;

            // Get invalid characters from Path and FileName
            string invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            
            // Remove any invalid characters
            foreach (char c in invalidChars)
            {
                returnedstring = returnedstring.Replace(c.ToString(), "");
            }
            return returnedstring;
        }
    }
    /// <summary>
    /// Load options that accept a family already in the project and overwrite its parameter values;
    /// for shared families the loaded family's version is chosen as the source.
    /// </summary>
    class FamilyOptions : IFamilyLoadOptions
    {
        bool IFamilyLoadOptions.OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
        {
            overwriteParameterValues = true;
            return true;
        }

        bool IFamilyLoadOptions.OnSharedFamilyFound(
          Family sharedFamily,
          bool familyInUse,
          out FamilySource source,
          out bool overwriteParameterValues)
        {
            source = FamilySource.Family;
            overwriteParameterValues = true;
            return true;
        }

    }
}
