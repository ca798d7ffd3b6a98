/*
 * Writes a list of objects to an ADO XML recordset file, with one row per object and one text
 * column per public property, plus a tSID column. ConvertToVNXML builds an in-memory client-side
 * recordset and takes its columns from the first element's type. It then copies each property
 * value into the current row, cleaning strings with RemoveSpecialCharacters, keeping only the
 * first string of list-typed values and turning AnnotatedLocation into a Location choice ID from
 * the VNProject given to the constructor. Each row is committed with Update, and the whole
 * recordset is saved as XML at the end.
 */
using ADODB;
using MqCenCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MqUtilsNET;
using VNDBUtils;
using VNDBUtils.DataObjects;
namespace GSuiteImporter
{
    public class Converter
    {
        /// <summary>
        /// Project whose Location field supplies the choice list that turns AnnotatedLocation text
        /// into an ID.
        /// </summary>
        VNProject _VNProject;
        public Converter(VNProject project)
        {
            _VNProject = project;
        }
        /// <summary>
        /// An empty list throws at the first element and a null item later throws inside the loop;
        /// the error is logged and handed to the caller, and no file is written.
        /// </summary>
        public void ConvertToVNXML<T>(string outputFileName, IList<T> sourceObject)
        {
            try
            {
                Recordset rs = new Recordset();
                rs.ActiveConnection = null;
                rs.CursorLocation = CursorLocationEnum.adUseClient;
                rs.CursorType = CursorTypeEnum.adOpenDynamic;
                rs.LockType = LockTypeEnum.adLockOptimistic;
                PropertyInfo[] objListArray;
                // Columns come from the first element's runtime type, so the other elements must
                // expose the same properties for GetValue below to read them.
                T srcObj = sourceObject[0];
                objListArray = srcObj.GetType().GetProperties();
                // Extra column that holds a cleaned copy of DeviceId; it stays unset in rows where
                // DeviceId is null.
                rs.Fields.Append("tSID", DataTypeEnum.adVarChar, 255, FieldAttributeEnum.adFldUnspecified);
                foreach (var prop in objListArray)
                {
                    // Each property becomes a 255-character text column, so every value is stored
                    // as a string. Fields are appended before Open because ADO fixes the field
                    // list once the recordset is open.
                    rs.Fields.Append(prop.Name, DataTypeEnum.adVarChar, 255, FieldAttributeEnum.adFldUnspecified);
                }
                rs.Open(outputFileName, Missing.Value, CursorTypeEnum.adOpenUnspecified, LockTypeEnum.adLockUnspecified, -1);
                foreach (var record in sourceObject)
                {
                    rs.AddNew(Missing.Value, Missing.Value);
                    foreach (var prop in objListArray)
                    {
                        var val = prop.GetValue(record);
                        if (val != null)
                        {
                            // Matches on the type name, such as List`1. Only the first element is
                            // kept, and only when it is a string: List<string> {"a","b"} stores
                            // "a", while an empty list, a null first item or a non-string item
                            // leaves the field unset.
                            if (val.GetType().Name.Contains("List"))
                            {
                                var strVal = String.Empty;
                                var firstItem = ((System.Collections.IEnumerable)val).Cast<object>().FirstOrDefault();
                                if (TryCast(firstItem, out strVal))
                                {
                                    rs.Fields[prop.Name].Value = firstItem.ToString();
                                }
                            }
                            else
                            {
                                // This is not an else branch, so after filling tSID a DeviceId
                                // also reaches the plain-string case below; "ab:12-x" lands as
                                // "ab12x" in both tSID and DeviceId.
                                if (prop.Name == "DeviceId")
                                {
                                    rs.Fields["tSID"].Value = RemoveSpecialCharacters(val.ToString());
                                }

                                // Dates keep only the day, formatted with the current culture's
                                // short date pattern.
                                if (val.GetType() == typeof(DateTime))
                                {
                                    rs.Fields[prop.Name].Value = ((DateTime)val).ToShortDateString();

                                }
                                else if (prop.Name == "AnnotatedLocation")
                                {
                                    // The cleaned text is matched against Short_Name in the
                                    // Location choice list. A match stores its ID, no match stores
                                    // 0, and text that cleans to empty leaves the field unset.
                                    var strValue = RemoveSpecialCharacters(val.ToString());
                                    MqEventLog.LogWarning("Find Match for AnnotatedLocation: " + strValue, MqEventLog.EventLogLevel.ProcessStepComplete);
                                    if (!string.IsNullOrEmpty(strValue))
                                    {
                                        var choice = (ChoiceValue)_VNProject.Fields.GetFieldByName("Location").GetChoiceList().MatchValue("Short_Name", strValue).FirstOrDefault();
                                        if (choice == null)
                                        {
                                            MqEventLog.LogWarning("choice is null: ", MqEventLog.EventLogLevel.ProcessStepComplete);
                                        }
                                        else
                                        {
                                            MqEventLog.LogWarning("Find Match for AnnotatedLocation: " + JsonConvert.SerializeObject(choice), MqEventLog.EventLogLevel.ProcessStepComplete);
                                        }
                                        if (choice != null)
                                        {
                                            MqEventLog.LogWarning("valueToCompare:" + JsonConvert.SerializeObject(choice));
                                            rs.Fields["AnnotatedLocation"].Value = choice.ID;
                                        }
                                        else
                                        {
                                            rs.Fields["AnnotatedLocation"].Value = 0;
                                        }

                                    }
                                }
                                else
                                {
                                    rs.Fields[prop.Name].Value = RemoveSpecialCharacters(val.ToString());
                                }

                            }
                        }
                        else
                        {
                            // Null properties are written as empty strings instead of being left
                            // unset.
                            rs.Fields[prop.Name].Value = string.Empty;
                        }

                    }
                    rs.Update(Missing.Value, Missing.Value);
                }
                // Save writes to the same path given to Open and fails on an existing file, so the
                // previous export's file is removed first.
                System.IO.File.Delete(outputFileName);
                rs.Save(outputFileName, PersistFormatEnum.adPersistXML);
                MqEventLog.LogWarning("outputFileName:" + outputFileName);

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Keeps only ASCII letters, digits, '.', '_' and space. For example, "Room-101/A" becomes
        /// "Room101A", and accented letters are dropped as well; an empty input gives an empty
        /// string.
        /// </summary>
        private string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Tests the type without throwing. A null obj fails the is check, so result becomes
        /// default(T) and the method returns false.
        /// </summary>
        private static bool TryCast<T>(object obj, out T result)
        {
            if (obj is T)
            {
                result = (T)obj;
                return true;
            }
            result = default(T);
            return false;
        }

    }
}
