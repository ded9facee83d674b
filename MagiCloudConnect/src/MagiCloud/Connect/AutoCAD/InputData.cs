using System;
using Newtonsoft.Json;
using BelviLix.Plugins;
using BelviLix.Plugins.MagiDefines;
using BelviLix.Plugins.MagiCOMClient;
using BelviLix.Plugins.Models;
using MagiCloud.Connect.Common;
using MagiCloud.Connect.Common.Models;
using MagiCloud.Connect.AutoCAD.Utils;
using ApplicationException = BelviLix.Plugins.ApplicationException;

namespace MagiCloud.Connect.AutoCAD
{
    /// <summary>
    /// Communicates with BelviLix for AutoCAD duct sizing software
    /// to get air handling unit's airflow and pressure information
    /// </summary>
    public class InputData
    {
        /// <summary>
        /// Get air flows and pressures from ducts
        /// </summary>
        /// <param name="statusBarTip">Text which user sees when BelviLix asks user to select duct(s)</param>
        /// <param name="json">Serialized air flows and pressure drops data in JSON format</param>
        /// <returns>True, if successfull; otherwise, false.</returns>
        public bool GetAirFlowsAndPressuresFromDucts(string statusBarTip, out string json)
        {
            //Initialize JSON as send/return value
            json = string.Empty;

            // Collects flow and pressure per system for the supply and extract sides across
            // repeated selections.
            AirSides airSides = new AirSides();

            //show user statusBarTip-text and start BelviLix's duct handling in a loop
            //until user selects enough amount of ducts (if supply + extract then two ducts or 
            //if supply or extract only one duct at the time until both, supply and extract, are found)
            //or user selects nothing and clicks ENTER(we get 0) or ESC(we get 1 from SelectObjectsRetVal.Cancel)
            SelectObjectsRetVal ret = SelectObjectsRetVal.Nothing;
            // Loops until Esc, or until a selection finishes with both a supply and an extract
            // system found. Only selections returning Nothing add data.
            while (true)
            {
                ret = SelectObjectsRetVal.Nothing;

                //Get selected ducts from BelviLix software
                AcadHandlesList selected_handles = ACADUtils.SelectObjects(statusBarTip, ref ret, true);

                //User hits ESC in BelviLix
                if (ret == SelectObjectsRetVal.Cancel)
                {
                    // A null airSides marks cancel. The JSON stays empty, but the method still
                    // returns true.
                    airSides = null;
                    break;
                }

                //Selections done, get out of here
                if (ret == SelectObjectsRetVal.Selected && airSides.SupplyAirSide.SystemFound(EWA_SystemType.EWA_SystemTypeSupplyAir) &&
                    airSides.ExtractAirSide.SystemFound(EWA_SystemType.EWA_SystemTypeExhaustAir))
                {
                    break;
                }

                //Get data from selected objects to airSides
                if (ret == SelectObjectsRetVal.Nothing)
                {
                    // Each batch of handles is merged into the same airSides, so the user can pick
                    // the supply and extract ducts in separate rounds.
                    if (selected_handles.Count > 0) GetDataFromACADObjects(selected_handles, ref airSides);
                }
            }

            if (airSides != null)
            {
                //Create Duct json from airside-objects
                DuctValues ductValues = new DuctValues();
                // Sums are rounded to whole numbers, so 12.5 rounds to 12 under banker's rounding
                // and 13.5 to 14.
                ductValues.SupplyAirflow = Convert.ToInt32(Math.Round(airSides.SupplyAirSide.SumAirFlowValues())).ToString();
                ductValues.SupplyPressureDrop = Convert.ToInt32(Math.Round(airSides.SupplyAirSide.SumPressureDropValues())).ToString();
                ductValues.ExtractAirflow = Convert.ToInt32(Math.Round(airSides.ExtractAirSide.SumAirFlowValues())).ToString();
                ductValues.ExtractPressureDrop = Convert.ToInt32(Math.Round(airSides.ExtractAirSide.SumPressureDropValues())).ToString();

                //Do not send empty values
                if (ductValues.SupplyAirflow == "0") ductValues.SupplyAirflow = string.Empty;
                if (ductValues.SupplyPressureDrop == "0") ductValues.SupplyPressureDrop = string.Empty;
                if (ductValues.ExtractAirflow == "0") ductValues.ExtractAirflow = string.Empty;
                if (ductValues.ExtractPressureDrop == "0") ductValues.ExtractPressureDrop = string.Empty;

                EnergyFileDataSingleValue<DuctValues> energySingleValue = new EnergyFileDataSingleValue<DuctValues>(ductValues);
                json = JsonConvert.SerializeObject(energySingleValue);
            }

            return true;
        }

        /// <summary>
        /// Reads airflow and pressure drop data from the selected BelviLix objects
        /// </summary>
        /// <param name="selected_handles">Selected AutoCAD Handles from the software</param>
        /// <param name="airSides">Output summarized airFlow data</param>
        private void GetDataFromACADObjects(AcadHandlesList selected_handles, ref AirSides airSides)
        {
            MagiComUtils comUtils = MagiComUtils.GetMagiComUtilsInstance();

            try
            {
                for (int i = 0; i < selected_handles.Count; i++)
                {
                    string handle = selected_handles[i];

                    string className = comUtils.GetPartAttribute<string>(handle, "/Part/Class/Name");

                    //Get system id as a key before we are doing anything else
                    string systemID = comUtils.GetPartAttribute<string>(handle, "/Part/System/ID", string.Empty);

                    //Check if system id is already added to the list and skip this iteration
                    //to avoid to read same system airflow values multiple times
                    if (!string.IsNullOrEmpty(className) && !airSides.ContainsSystem(systemID))
                    {
                        //If MAGI connector or MAGI duct segment, let's add them to the list
                        if (className == "MAGIPathwayConnector" || className == "MAGIPathwaySegment")
                        {
                            //If MAGI connector, let's check if it's untyped in order to read the correct values
                            if (className != "MAGIPathwayConnector" || comUtils.IsPartOfType(handle, "EWAPART_UNTYPEDFITTING"))
                            {
                                double flow = comUtils.GetPartAttribute<double>(handle, "/Part/qv_SizingFlow/ls", 0);
                                double pressureDrop = comUtils.GetPartAttribute<double>(handle, "/Part/p_SizingFlow/Pa", 0);
                                EWA_SystemType systemType = comUtils.GetPartAttribute<EWA_SystemType>(handle, "/Part/System/Type/ID", EWA_SystemType.EWA_SystemTypeUnknown);

                                airSides.AddSystem(systemID, systemType, flow, pressureDrop);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading attributes, for any part, is reported as this zero or
                // uncalculated flow message. Systems added before the failure stay in airSides.
                throw new ApplicationException("Airflow of the selected duct connection is zero or not calculated. Please calculate first the duct flow summation.");
            }
        } //end of GetDataFromACADObjects
    }
}
