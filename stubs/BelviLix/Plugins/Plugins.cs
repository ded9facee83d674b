// Stand-in for the BelviLix plug-in library (BelviLix.Plugins): its exception, project systems,
// system types and the airflow sums of the supply and extract sides.
using System;
using System.Collections.Generic;
using System.Linq;
using BelviLix.Plugins.MagiDefines;

namespace BelviLix.Plugins
{
    public class ApplicationException : Exception
    {
        public ApplicationException(string message) : base(message)
        {
        }
    }

    public class BelviLixProjectSystem
    {
        public BelviLixProjectSystem(string id, string name, int systemTypeId, string userCode)
        {
            ID = id;
            Name = name;
            SystemTypeID = systemTypeId;
            UserCode = userCode;
        }

        public string ID { get; }
        public string Name { get; }
        public int SystemTypeID { get; }
        public string UserCode { get; }
    }
}

namespace BelviLix.Plugins.MagiDefines
{
    public enum EWA_SystemType
    {
        EWA_SystemTypeUnknown = 0,
        EWA_SystemTypeSupplyAir = 1,
        EWA_SystemTypeExhaustAir = 2
    }
}

namespace BelviLix.Plugins.Models
{
    /// <summary>The systems of one air side, each with its airflow and pressure drop.</summary>
    public class AirSide
    {
        private readonly List<Tuple<string, EWA_SystemType, double, double>> systems = new List<Tuple<string, EWA_SystemType, double, double>>();

        public bool SystemFound(EWA_SystemType systemType) => systems.Any(s => s.Item2 == systemType);

        public double SumAirFlowValues() => systems.Sum(s => s.Item3);

        public double SumPressureDropValues() => systems.Sum(s => s.Item4);

        internal bool Contains(string systemId) => systems.Any(s => s.Item1 == systemId);

        internal void Add(string systemId, EWA_SystemType systemType, double flow, double pressureDrop)
        {
            systems.Add(Tuple.Create(systemId, systemType, flow, pressureDrop));
        }
    }

    /// <summary>Supply air systems make the supply side, exhaust air systems the extract side.</summary>
    public class AirSides
    {
        public AirSide SupplyAirSide { get; } = new AirSide();
        public AirSide ExtractAirSide { get; } = new AirSide();

        public bool ContainsSystem(string systemId) => SupplyAirSide.Contains(systemId) || ExtractAirSide.Contains(systemId);

        /// <summary>A system of another type is left out.</summary>
        public void AddSystem(string systemId, EWA_SystemType systemType, double flow, double pressureDrop)
        {
            if (systemType == EWA_SystemType.EWA_SystemTypeSupplyAir)
                SupplyAirSide.Add(systemId, systemType, flow, pressureDrop);
            else if (systemType == EWA_SystemType.EWA_SystemTypeExhaustAir)
                ExtractAirSide.Add(systemId, systemType, flow, pressureDrop);
        }
    }
}
