/*
 * Groups machine-related model types: the MachineType codes, a list wrapper, a response pairing
 * two such lists, and a category/value pair.
 */
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace FendaFen.Portable.Models.MaquinasModel
{
    public class MaquinasModel
    {
        public MaquinasModel()
        {
        }

        // Tipos de maquina (tipo_maquina): cada uno abre su panel de control y su HMI.
        public enum MachineType
        {
            /// <summary>
            /// Values are explicit and non-contiguous (5 then 13), so casting any other integer
            /// yields an unnamed MachineType rather than an error.
            /// </summary>
            NormalMachine = 1,
            ExtrusionMachines = 2,
            PrintingMachines = 3,
            InjectionMachines = 4,
            InductionOvens = 5,
            Facilities = 13,
            FacilitiesWithoutProcess = 14
        }

        public class MaquinaDataList
        {
            public List<MaquinaModel.MaquinaModel.MaquinaData> data { get; set; }
        }

        public class cargarMaquinasResponse
        {
            public MaquinaDataList maquinas { get; set; }
            public MaquinaDataList maquinasTodas { get; set; }

            /// <summary>
            /// Stores both list references as given, without copying or null checks.
            /// </summary>
            public cargarMaquinasResponse(MaquinaDataList maquinas, MaquinaDataList maquinasTodas)
            {
                this.maquinas = maquinas;
                this.maquinasTodas = maquinasTodas;
            }
        }

        /// <summary>
        /// Separate type from InstalacionesModel.CategoricalData with the same shape, so instances
        /// of one cannot be passed where the other is expected.
        /// </summary>
        public class CategoricalData
        {
            public Object Category { get; set; }
            public double Value { get; set; }
            public void copy(CategoricalData cat)
            {
                Category = cat.Category;
                Value = cat.Value;
            }
        }

    }
}
