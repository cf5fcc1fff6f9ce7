/*
 * Reads and writes Revit parameter values by switching on their storage type, and gathers an
 * element's instance and type parameters into one list. getValue turns every value into text,
 * while setValue converts a loosely typed input to the storage type before calling the matching
 * Set overload.
 */
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace DynaMEP.Lib
{
    [IsVisibleInDynamoLibrary(false)]
    public static class ParameterUtils
    {
        /// <summary>
        /// A null parameter yields an empty string instead of throwing; doubles come back in Revit
        /// internal units, formatted with the current culture.
        /// </summary>
        public static string getValue(this Autodesk.Revit.DB.Parameter p)
        {
            if (p == null)
            {
                return string.Empty;
            }

            switch (p.StorageType)
            {
                case StorageType.Double:
                    return p.AsDouble().ToString();
                case StorageType.ElementId:
                    try
                    {
                        return p.AsElementId().IntegerValue.ToString();
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                case StorageType.Integer:
                    return p.AsInteger().ToString();
                case StorageType.String:
                    return p.AsString();
                case StorageType.None:
                    // Storage type None has no raw value, so the displayed value string is
                    // returned instead.
                    return p.AsValueString();
                default:
                    return string.Empty;
            }
        }

        [IsVisibleInDynamoLibrary(false)]
        public static bool setValue(this Autodesk.Revit.DB.Parameter p, object value)
        {
            if (p.IsReadOnly || value == null)
            {
                return false;
            }

            switch (p.StorageType)
            {
                case StorageType.Double:
                    p.Set(Convert.ToDouble(value));
                    break;
                case StorageType.ElementId:
                    // Text such as "12345" is parsed into an integer id; any other value goes
                    // through an as-cast to ElementId.
                    if (value is string)
                    {
                        var id = Convert.ToInt32(value);
                        p.Set(new ElementId(id));
                    }
                    else
                    {
                        p.Set(value as ElementId);
                    }

                    break;
                case StorageType.Integer:
                    p.Set(Convert.ToInt32(value));
                    break;
                case StorageType.String:
                    p.Set(value.ToString());
                    break;
                case StorageType.None:
                    p.SetValueString(value as string);
                    break;
                default:
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// Instance parameters come first, then those of the element's type when requested and a
        /// type exists, so a name defined on both appears twice.
        /// </summary>
        public static List<Autodesk.Revit.DB.Parameter> GetAllParameters(this Autodesk.Revit.DB.Element el, bool isIncludeTypePara = true)
        {
            var list = new List<Autodesk.Revit.DB.Parameter>();
            foreach (Autodesk.Revit.DB.Parameter p in el.Parameters)
            {
                list.Add(p);
            }
            if (isIncludeTypePara)
            {
                var elType = el.Document.GetElement(el.GetTypeId());
                if (elType != null)
                {
                    foreach (Autodesk.Revit.DB.Parameter p in elType.Parameters)
                        list.Add(p);
                }
            }

            return list;
        }
    }
}
