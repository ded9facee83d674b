/*
 * Static helpers that connect MagiCloud product data to BelviLix running in AutoCAD: fixed
 * discipline lists, the interface language read from the registry, BelviLix system lists, a loaded
 * check, the choice of AutoCAD button settings for a product, sound values read from a product
 * database, and connection stub creation. The BelviLix calls all go through the shared instance
 * returned by MagiComUtils.GetMagiComUtilsInstance. CreateConnectionStubs reads part attributes
 * from BelviLix, takes port sizes from the QPD stream through QbaseHandler, then calls
 * GetSoundAttenuation on the same stream. It then passes all of these to BelviLix in a single stub
 * group call.
 */
using BelviLix.Plugins;
using BelviLix.Plugins.MagiCOMClient;
using MagiCloud.Connect.Common;
using MagiCloudController.Data;
using MagiCloudController.UIData;
using MagiCloudController.Utils;
using MagiCloudController.Utils.QPD;
using MagiQpd;
using MagiQpdSrv;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media.Media3D;
using BelviLixProjectSystem = BelviLix.Plugins.MagiCOMClient.BelviLixProjectSystem;

namespace MagiCloud.Connect.AutoCAD
{
    /// <summary>
    /// All members are static and the class keeps no state of its own.
    /// </summary>
    public class MCUtils
    {
        /// <summary>
        /// Disciplines that MagiCloud Connect supports for AutoCAD products related to ventilation 
        /// </summary>
        public static List<disciplineId> HPVdisciplines { get { return new List<disciplineId>{ disciplineId.MagiQpd_discipline_duct,
            disciplineId.MagiQpd_discipline_duct_fitting,
            disciplineId.MagiQpd_discipline_flexible_hose};
            } }

        /// <summary>
        /// Disciplines that MagiCloud Connect supports for AutoCAD products related to electrical installations 
        /// </summary>
        public static List<disciplineId> MCEdisciplines
        {
            get
            {
                // Each get builds a new list, so a caller can change the returned list without
                // affecting later callers.
                return new List<disciplineId>{disciplineId.MagiQpd_discipline_electric_cable,
                disciplineId.MagiQpd_discipline_conduit,
                disciplineId.MagiQpd_discipline_cable_ladder,
                disciplineId.MagiQpd_discipline_sleeves_conduits_wires};
            }
        }

        /// <summary>
        /// Get BelviLix language. As default, returns English
        /// </summary>
        /// <returns>Language</returns>
        public static string GetBelviLixLanguage()
        {
            // This default is what the method returns when the key or value is absent, when the
            // code is not in the switch, or when anything in the try block throws.
            string language = "en";

            try
            {
                // The key is opened under the current user's hive, so the setting is per user.
                string BelviLixRegistryPath = @"SOFTWARE\Welvidor Oy\BelviLix"; //use "@" to prevent compiler error

                //open BelviLix registration for access to language setting
                using (RegistryKey BelviLixRegistry = Registry.CurrentUser.OpenSubKey(BelviLixRegistryPath))

                //Get settings from registry                                           
                if (BelviLixRegistry != null)
                {
                    // The value comes back as an object, so Convert.ToInt32 accepts a stored
                    // integer or a numeric string. A non-numeric string throws and the empty catch
                    // swallows it, leaving "en".
                    object userLanguage = BelviLixRegistry.GetValue("InterfaceLng");

                    if (userLanguage != null)
                    {
                        switch (Convert.ToInt32(userLanguage))
                        {
                            // Code 1514 breaks without assigning, so the result stays "en", the
                            // same as 1512. As an example, a stored 1513 gives "de".
                            case 1514:
                                break;
                            case 1512:
                                language = "en";
                                break;
                            case 1513:
                                language = "de";
                                break;
                            case 1515:
                                language = "fr";
                                break;
                            case 1528:
                                language = "ru";
                                break;
                            case 1539:
                                language = "zh-CN";
                                break;
                        }
                    }
                }
            }
            catch
            {

            }

            return language;
        }

        /// <summary>
        /// Get list of BelviLix systems 
        /// </summary>
        /// <returns>BelviLix systems</returns>
        public static List<BelviLixProjectSystem> GetBelviLixSystems()
        {
            // The helper instance is shared, so every method here talks to BelviLix through the
            // same object.
            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();

            // Ductwork systems come first and heating systems are appended after them, so the
            // result lists ductwork systems before heating systems.
            List<BelviLixProjectSystem> systemsForVentilation = magiComUtils.GetSystems("ductwork");
            systemsForVentilation.AddRange(magiComUtils.GetSystems("Heating"));   //add also duct heating and pipework heating systems because BelviLix to MagiCloud data transfer is supported

            return systemsForVentilation;
        }
        /// <summary>
        /// Checks if Autodesk software BelviLix is loaded (AutoCAD in our case)
        /// </summary>
        /// <returns>false if it's not loaded</returns>
        public static bool IsBelviLixLoaded(string header)
        {
            // The numeric argument is passed as it stands.
            bool BelviLixLoaded = MagiComUtils.GetMagiComUtilsInstance().IsBelviLixLoaded(20173206);
            // When BelviLix is not loaded, the user sees an info message with the header as its
            // caption and the two resource texts on separate lines. The flag is returned either
            // way.
            if (!BelviLixLoaded)
            {
                Common.Utils.ShowInfoMessage(header, String.Format("{0}{1}{2}", Resources.ErrorToAddProduct, Environment.NewLine, Resources.InstallBelviLixVersion));
            }

            return BelviLixLoaded;
        }



        /// <summary>
        /// Only ductwork systems are included, unlike GetBelviLixSystems. Each client-side system
        /// is copied into a BelviLix.Plugins system using its ID, Name, SystemTypeID and UserCode.
        /// </summary>
        public static List<BelviLix.Plugins.BelviLixProjectSystem> GetBelviLixVentilationSystems()
        {
            List<BelviLix.Plugins.BelviLixProjectSystem> systemsForVentilation = new List<BelviLix.Plugins.BelviLixProjectSystem>();
            foreach (BelviLixProjectSystem system in MagiComUtils.GetMagiComUtilsInstance().GetSystems("ductwork"))
            {
                systemsForVentilation.Add(new BelviLix.Plugins.BelviLixProjectSystem(system.ID, system.Name, system.SystemTypeID, system.UserCode));
            }
            return systemsForVentilation;
        }

        /// <summary>
        /// Get autoCAD settings from app settings
        /// </summary>
        public static bool TakeActiveSettings(ApplicationSettings settings, SelectionToolProductData productData, ref AutoCADButton activeSettings)
        {
            bool parseOk = false;
            //if there is only default settings
            if (settings.AutoCADSettings.Buttons.All(p => p.PartProperties.Count == 0))
            {
                // All() is also true when there are no buttons, so an empty button list takes this
                // branch and uses the application's active button.
                activeSettings = settings.ActiveButton;
                parseOk = true;
            }
            else
            {
                //Get button settings of selected productData.
                activeSettings = settings.AutoCADSettings.Buttons.FirstOrDefault(p => p.PartProperties.Any(c => (uint)c.PartClass == productData.PartClassID));
                // FirstOrDefault returns the first button whose part properties contain the
                // product's PartClassID, or null if no button does.
                if (activeSettings != null)
                {
                    parseOk = true;
                }
                else
                {
                    // On this path the ref argument has been set to null and the method returns
                    // false, so callers must check the result before using the settings.
                    Common.Utils.ShowErrorMessage(settings.AppName, "Could not find settings for selected part class " + productData.PartClassName);
                }
            }

            return parseOk;

        }

        /// <summary>
        /// Gets sound attenuation values
        /// </summary>
        /// <param name="qpdStream">Database</param>
        /// <param name="classID">Class id for where database is searched</param>
        /// <param name="productID">Product id which is searched</param>
        /// <returns>Sound attenuation values</returns>
        public static List<double> GetSoundAttenuation(MemoryStream qpdStream, uint classID, string productID)
        {
            List<double> retValue = new List<double>();

            Qbase.CQbaseFile qbFile = new Qbase.CQbaseFile();
            // Both failure checks close the database and throw, so callers never receive a partial
            // list.
            if (!qbFile.readStreamBuffer(qpdStream))
            {
                // Both failures close the database and throw, so callers never receive a partial list.
                qbFile.closeDatabase();
                throw new Exception("Could not read database.");
            }

            // This positions the file on the record that matches both the class ID and the product
            // ID; the struct read below comes from that record.
            if (!qbFile.fetchEqualRec(classID, productID))
            {
                qbFile.closeDatabase();
                throw new Exception(string.Format("Could not find product {0} from database.", productID));
            }


            // Attribute 1654 is read as a CdLw struct. Its eight fields are added in order, so
            // index 0 holds dLw63 and index 7 holds dLw8000.
            Type type = eaid.TryGetComplexTypeForAttribute(1654, false);
            CdLw soundPower = (CdLw)qbFile.getStruct(1654, type);
            retValue.Add(soundPower.dLw63);
            retValue.Add(soundPower.dLw125);
            retValue.Add(soundPower.dLw250);
            retValue.Add(soundPower.dLw500);
            retValue.Add(soundPower.dLw1000);
            retValue.Add(soundPower.dLw2000);
            retValue.Add(soundPower.dLw4000);
            retValue.Add(soundPower.dLw8000);

            // The database is closed only after all values have been read from the record.
            qbFile.closeDatabase();

            return retValue;
        }
        /// <summary>
        /// Creates BelviLix connection stubs
        /// </summary>
        /// <param name="mainPartHandle">Parts BelviLix handle</param>
        /// <param name="qpdStream">Database</param>
        /// <param name="classID">Class id for where database is searched</param>
        /// <param name="productID">Product id which is searched</param>
        /// <param name="systemID">BelviLix system id</param>
        /// <returns>Belvilix handle of stub group</returns>
        public static string CreateConnectionStubs(string mainPartHandle, MemoryStream qpdStream, uint classID, string productID, string systemID)
        {
            // An empty string is returned when no connection points match any port size, and no
            // stub group is created in that case.
            string stubGroupHandle = string.Empty;
            MagiComUtils mc = MagiComUtils.GetMagiComUtilsInstance();

            List<BelviLixConnectionStub> conns = new List<BelviLixConnectionStub>();
            // The attribute holds the part's connection point IDs separated by single spaces; for
            // example, "1 2" splits into "1" and "2".
            string connsString = mc.GetPartAttribute<string>(mainPartHandle, "/Part/Geometry/Qmodel/Connectionpoint/IDs");
            if (!string.IsNullOrWhiteSpace(connsString))
            {
                List<string> conn = connsString.Split(' ').ToList();
                if (conn != null && conn.Count() > 0)
                {
                    // Port sizes are read from the product database, and only ports whose
                    // connectionpointID, as a string, appears among the part's IDs produce a stub.
                    List<CConnectionPortSizes> connectionPortSizes = QbaseHandler.GetConnectionPortSizes(qpdStream, classID, productID);

                    foreach (CConnectionPortSizes connPortSize in connectionPortSizes)
                    {
                        string connName = conn.FirstOrDefault(c => c == connPortSize.connectionpointID.ToString());
                        if (!string.IsNullOrWhiteSpace(connName))
                        {
                            // Position, direction and normal are read in world coordinates through
                            // an attribute path indexed by the matched connection name.
                            Point3D pos = mc.GetPartAttribute<Point3D>(mainPartHandle, "/Part/Geometry/Qmodel/Connectionpoint[" + connName + "]/Position/WCS");
                            Point3D dirPoint = mc.GetPartAttribute<Point3D>(mainPartHandle, "/Part/Geometry/Qmodel/Connectionpoint[" + connName + "]/Direction/WCS");
                            Point3D normalPoint = mc.GetPartAttribute<Point3D>(mainPartHandle, "/Part/Geometry/Qmodel/Connectionpoint[" + connName + "]/Normal/WCS");

                            // The direction and normal come back as points and are copied
                            // component by component into vectors for the stub.
                            Vector3D direction = new Vector3D(dirPoint.X, dirPoint.Y, dirPoint.Z);
                            Vector3D normal = new Vector3D(normalPoint.X, normalPoint.Y, normalPoint.Z);
                            // The port's b size is passed as the first dimension and the other
                            // three are set to 0.
                            conns.Add(new BelviLixConnectionStub(connPortSize.b, 0, 0, 0, pos, direction, normal));

                        }
                    }
                }
            }

            // The sound values are read even when no stubs were built. A database or product
            // failure throws here, before any stub is created.
            List<double> soundAttenuation = GetSoundAttenuation(qpdStream, classID, productID);

            if (conns != null && conns.Count() > 0)
            {
                // Int32.Parse throws when systemID is not numeric. The stub list is converted to
                // the interface collection that CreateConnectionStub takes.
                stubGroupHandle = mc.CreateConnectionStub("NBranch", mainPartHandle, Int32.Parse(systemID), -1, string.Empty, 0, 0, 0, 0, 0, null, soundAttenuation, TypeConversion.ConvertCollectionToCollectionOf<BelviLixConnectionStub, IBelviLixConnectionStub>(conns));
            }

            return stubGroupHandle;
        }
    }
}
