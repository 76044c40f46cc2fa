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

        public class MaquinaDataList
        {
            public List<MaquinaModel.MaquinaModel.MaquinaData> data { get; set; }
        }

        public class cargarMaquinasResponse
        {
            public MaquinaDataList maquinas { get; set; }
            public MaquinaDataList maquinasTodas { get; set; }

            public cargarMaquinasResponse(MaquinaDataList maquinas, MaquinaDataList maquinasTodas)
            {
                this.maquinas = maquinas;
                this.maquinasTodas = maquinasTodas;
            }
        }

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
