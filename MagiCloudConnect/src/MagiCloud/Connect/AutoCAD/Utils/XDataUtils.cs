using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using BelviLix.Plugins;
using System;
using System.Text;
using ApplicationException = BelviLix.Plugins.ApplicationException;

namespace MagiCloud.Connect.AutoCAD.Utils
{
    /// <summary>
    /// Static helpers that store and read named strings on drawing objects, either as XData under a
    /// registered application name or as Xrecords in the object's extension dictionary. Values
    /// longer than one string slot are split into indexed parts such as name:1="...", name:2="...".
    /// </summary>
    public class XDataUtils
    {

        /// <summary>
        /// Sets XData Strings to given AutoCAD object
        /// </summary>
        public static void SetXData(string objectHandle, string appName, string stringName, string stringValue)
        {
            // Every failure inside is caught and passed on wrapped in an ApplicationException.
            try
            {
                // The handle is resolved against the active document only, so it must belong to
                // the drawing currently open in front.
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;


                // Writing from outside a command context needs the document lock; without it,
                // opening the entity for write fails.
                using (DocumentLock doclock = doc.LockDocument())
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The handle string is parsed as hexadecimal, so "1A3" becomes 419. A
                            // non-hex string throws here and is passed on by the catch below.
                            Autodesk.AutoCAD.DatabaseServices.Handle autocadHandle = new Autodesk.AutoCAD.DatabaseServices.Handle(Convert.ToInt64(objectHandle, 16));
                            Entity entity = tr.GetObject(doc.Database.GetObjectId(false, autocadHandle, 0), OpenMode.ForWrite) as Entity;

                            // The application name must exist in the RegApp table before XData can
                            // be assigned under it, so registration comes before building the
                            // buffer.
                            AddRegAppTableRecord(tr, doc.Database, appName);


                            ResultBuffer rb = new ResultBuffer();
                            // Code 1001 marks the owning application name and has to be the first
                            // item of the XData buffer.
                            TypedValue tvStart = new TypedValue(1001, appName);
                            rb.Add(tvStart);

                            // Autocad does not allow XData strings longer than 255 characters
                            // For longer strings we must break them with indexes and put them into more String XDatas            
                            int totalLength = 255 - stringName.Length - 2 - 4; // 4 from "5:1="
                            // One more than the number of parts, because the loop below counts
                            // from 1. With a slot of 240 and a 600 character value, 600 / 240 = 2
                            // remainder 120, giving 3 parts and numberOfElements 4. An
                            // empty value gives 1 and writes only the application name.
                            int numberOfElements = 1 + (stringValue.Length % totalLength == 0 ? stringValue.Length / totalLength : stringValue.Length / totalLength + 1);

                            for (int i = 1; i < numberOfElements; i++)
                            {
                                // Part i takes characters from (i - 1) * totalLength. The last
                                // part takes only the remainder, so Substring never runs past the
                                // end. Each part is wrapped in quotes that GetXData strips again.
                                rb.Add(new TypedValue(1000, string.Format("{0}:{1}=\"{2}\"", stringName, i, stringValue.Substring((i - 1) * totalLength, (i * totalLength < stringValue.Length) ? totalLength : stringValue.Length - ((i - 1) * totalLength)))));
                            }


                            using (rb)
                            {
                                // Assigning XData under this application name replaces any earlier
                                // XData of the same application, so every part of the string is
                                // written in one assignment.
                                entity.XData = rb;
                            }

                            tr.Commit();
                        }
                        catch (Exception ex)
                        {
                            tr.Abort();
                            throw new ApplicationException(ex.ToString());
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new ApplicationException(exc.ToString());
            }
        } //end of SetXData


        /// <summary>
        /// Gets XData String from given AutoCAD object
        /// </summary>
        /// <param name="objectHandle">Handle to the AutoCAD object</param>
        /// <param name="appName">AppName that can be used to set owner for Xdata String</param>
        /// <param name="stringName">Case sensitive name of the saved string</param>
        /// <returns>XData String</returns>
        public static string GetXData(string objectHandle, string appName, string stringName)
        {
            // String is build from separate parts of a single string
            // Because Autocad does not allow strings longer than 32767 characters
            StringBuilder sb = new StringBuilder();

            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                // This read-only transaction is aborted in the finally block, because nothing read
                // here needs to be committed.
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Autodesk.AutoCAD.DatabaseServices.Handle autocadHandle = new Autodesk.AutoCAD.DatabaseServices.Handle(Convert.ToInt64(objectHandle, 16));
                        Entity entity = tr.GetObject(doc.Database.GetObjectId(false, autocadHandle, 0), OpenMode.ForRead) as Entity;

                        // A handle pointing to a non-entity object gives null here and an empty
                        // result.
                        if (entity != null)
                        {
                            using (ResultBuffer rb = entity.GetXDataForApplication(appName))
                            {
                                if (rb != null)
                                {
                                    TypedValue[] tvs = rb.AsArray();

                                    bool moreValues = true;
                                    // Looks for parts 1, 2, 3 and so on, in order, and stops at
                                    // the first missing index. A gap in numbering cuts off
                                    // everything after it. The parts may appear in any order in
                                    // the buffer.
                                    for (int i = 0; i < tvs.Length && moreValues; i++)
                                    {
                                        StringBuilder beginningString = new StringBuilder();
                                        beginningString.AppendFormat("{0}:{1}=\"", stringName, i + 1);
                                        moreValues = false;

                                        for (int j = 0; j < tvs.Length; j++)
                                        {
                                            // The prefix includes the name, index and opening
                                            // quote, so "a:1" does not match "a:10". The name
                                            // match is case-sensitive.
                                            if (tvs[j].TypeCode == 1000 && ((string)tvs[j].Value).IndexOf(beginningString.ToString()) == 0)
                                            {
                                                // Drops the prefix and the one trailing quote
                                                // character added by SetXData.
                                                sb.Append(((string)tvs[j].Value).Substring(beginningString.Length, ((string)tvs[j].Value).Length - beginningString.Length - 1));
                                                moreValues = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException(ex.ToString());
                    }
                    finally
                    {
                        tr.Abort();
                    }
                }
            }
            catch (Exception exc)
            {
                throw new ApplicationException(exc.ToString());
            }

            // When the object, application or name is missing, the result is an empty string and
            // never null; an error is passed on.
            return sb.ToString();
        } // end of GetXData

        /// <summary>
        /// Removes XData from given AutoCAD object
        /// </summary>
        /// <param name="objectHandle">Handle to the AutoCAD object</param>
        /// <param name="appName">AppName which is used for some XData</param>
        public static void RemoveXData(string objectHandle, string appName)
        {
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;


                using (DocumentLock doclock = doc.LockDocument())
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            Autodesk.AutoCAD.DatabaseServices.Handle autocadHandle = new Autodesk.AutoCAD.DatabaseServices.Handle(Convert.ToInt64(objectHandle, 16));
                            Entity entity = tr.GetObject(doc.Database.GetObjectId(false, autocadHandle, 0), OpenMode.ForRead) as Entity;

                            using (ResultBuffer rb = entity.GetXDataForApplication(appName))
                            {
                                if (rb != null)
                                {
                                    // The entity is opened for read first and upgraded only when
                                    // XData exists, so objects without it are never modified.
                                    entity.UpgradeOpen();
                                    // A buffer holding only the 1001 application name clears that
                                    // application's XData and leaves other applications' XData in
                                    // place.
                                    entity.XData = new ResultBuffer(new TypedValue(1001, appName));
                                    rb.Dispose(); // Removes
                                    // Commit only happens when something was removed. Otherwise
                                    // the transaction is disposed without commit, which discards
                                    // it.
                                    tr.Commit();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            tr.Abort();
                            throw new ApplicationException(ex.ToString());
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new ApplicationException(exc.ToString());
            }
        } // end of RemoveXData

        /// <summary>
        /// Stores the value as an Xrecord under the given key in the entity's extension dictionary,
        /// split into indexed parts like SetXData. Exceptions here are not caught and reach the
        /// caller.
        /// </summary>
        public static void SetXrecord(string objectHandle, string appName, string key, string stringValue)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (DocumentLock doclock = doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Autodesk.AutoCAD.DatabaseServices.Handle AcadHandle = new Autodesk.AutoCAD.DatabaseServices.Handle(Convert.ToInt64(objectHandle, 16));
                    // The direct cast throws if the handle does not refer to an Entity, so the
                    // null check below never sees a non-entity.
                    Entity ent = (Entity)tr.GetObject(doc.Database.GetObjectId(false, AcadHandle, 0), OpenMode.ForRead);

                    AddRegAppTableRecord(tr, doc.Database, appName);

                    ResultBuffer rb = new ResultBuffer();
                    // Unlike XData, the leading item is a plain 1000 string holding the
                    // application name. ResultBufferToString skips it because it does not start
                    // with the key prefix.
                    TypedValue tvStart = new TypedValue(1000, appName);
                    rb.Add(tvStart);

                    // Autocad does not allow strings longer than 32767 characters plus 2 characters for ()
                    // For longer strings we must break them with indexes and put them into more String XDatas            
                    int totalLength = 32768 - key.Length - 2 - 4; // 4 from "5:1="
                    // One more than the number of parts, as in SetXData.
                    int numberOfElements = 1 + (stringValue.Length % totalLength == 0 ? stringValue.Length / totalLength : stringValue.Length / totalLength + 1);

                    for (int i = 1; i < numberOfElements; i++)
                    {
                        rb.Add(new TypedValue(1000, string.Format("{0}:{1}=\"{2}\"", key, i, stringValue.Substring((i - 1) * totalLength, (i * totalLength < stringValue.Length) ? totalLength : stringValue.Length - ((i - 1) * totalLength)))));
                    }

                    if (ent != null)
                    {
                        ent.UpgradeOpen();
                        if (ent.ExtensionDictionary.IsNull)
                        {
                            ent.CreateExtensionDictionary();
                        }
                        DBDictionary entDict = (DBDictionary)tr.GetObject(ent.ExtensionDictionary, OpenMode.ForWrite);
                        Xrecord xRec = new Xrecord();
                        xRec.Data = rb;
                        // SetAt with an existing key replaces the earlier Xrecord, so each key
                        // keeps a single value per entity.
                        entDict.SetAt(key, xRec);
                        tr.AddNewlyCreatedDBObject(xRec, true);
                    }

                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Returns null when the object is not an entity, has no extension dictionary, or has no
        /// Xrecord under the key. The parameter appName is not read.
        /// </summary>
        public static string GetXrecord(string objectHandle, string appName, string key)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            ResultBuffer rb = new ResultBuffer();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Autodesk.AutoCAD.DatabaseServices.Handle AcadHandle = new Autodesk.AutoCAD.DatabaseServices.Handle(Convert.ToInt64(objectHandle, 16));

                Xrecord xRec = new Xrecord();

                Entity ent = tr.GetObject(doc.Database.GetObjectId(false, AcadHandle, 0), OpenMode.ForRead, false) as Entity;

                if (ent != null)
                {
                    try
                    {
                        DBDictionary entDict = (DBDictionary)tr.GetObject(ent.ExtensionDictionary, OpenMode.ForRead, false);
                        // A missing dictionary or key throws inside GetObject or GetAt, and that
                        // exception is turned into the null return.
                        return ResultBufferToString(((Xrecord)tr.GetObject(entDict.GetAt(key), OpenMode.ForRead, false)).Data, key);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }

            return null;
        }

        #region Private methods

        // Adds RegAppTableRecord to given AutoCAD database
        // This method is done automatically as a part of largest XData transaction
        private static void AddRegAppTableRecord(Transaction tr, Database db, string name)
        {
            // Opened for read first and upgraded only when the name has to be added, so the table
            // is not modified in the common case.
            RegAppTable regTable = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead);

            if (!regTable.Has(name))
            {
                regTable.UpgradeOpen();

                RegAppTableRecord regAppTableRecord = new RegAppTableRecord();
                regAppTableRecord.Name = name;
                regTable.Add(regAppTableRecord);
                tr.AddNewlyCreatedDBObject(regAppTableRecord, true);
            }
        }

        // ResultBufferToString constructs plain string from given XData
        // from string parts of values
        private static string ResultBufferToString(ResultBuffer rb, string stringName)
        {
            StringBuilder sb = new StringBuilder();

            if (rb != null)
            {
                // The first pass only counts items, which sets the upper bound on how many
                // numbered parts can be looked up.
                ResultBufferEnumerator enumerator = rb.GetEnumerator();

                int i = 0;
                while (enumerator.MoveNext())
                {
                    i++;
                }
                enumerator.Reset();

                for (int index = 0; index < i; index++)
                {
                    StringBuilder beginningString = new StringBuilder();
                    beginningString.AppendFormat("{0}:{1}=\"", stringName, index + 1);

                    // The enumerator is not reset between indices. Each index continues from where
                    // the previous match stopped, so parts must be stored in ascending order. A
                    // missing index consumes the rest of the buffer.
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current.TypeCode == 1000)
                        {
                            if (((string)enumerator.Current.Value).IndexOf(beginningString.ToString()) == 0)
                            {
                                // Removes the name:index=" prefix and the trailing quote.
                                sb.Append(((string)enumerator.Current.Value).Substring(beginningString.Length, ((string)enumerator.Current.Value).Length - beginningString.Length - 1));
                                break;
                            }
                        }
                    }
                }
            }
            return sb.ToString();
        }

        #endregion Private methods
    } // end of class declaration
} // end of namespace MagiCloud.Connect.AutoCAD.Utils
