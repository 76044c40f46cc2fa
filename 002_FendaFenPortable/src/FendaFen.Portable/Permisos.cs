/*
 * Serializable permission data with no behaviour of its own. `permisos` holds a list of
 * `itemPermisos` entries, each pairing a machine id string with a permission string, and a list of
 * `itemMaquinas` entries. Each `itemMaquinas` carries one machine's menu and feature switches as
 * public fields, which serializers fill directly.
 */
using System;
using System.Collections.Generic;
using FendaFen.Portable;
using FendaFen.Portable.Models.MaquinaModel;

namespace FendaFen.Portable
{
    [Serializable]
    public class permisos
    {
        public List<itemPermisos> d;
        public List<itemMaquinas> maquinas;
    }

    [Serializable]
    public class itemPermisos
    {
        public string idMaquinas;
        public string permisoMaquinas;
    }

    [Serializable]
    public class itemMaquinas
    {
        public int id;
        public int idMaquina;
        public bool menuInicio;
        public bool menuFueraTaller;
        public bool menuCambioMonitor;
        public bool menuMes;
        public bool menuHerramientas;
        public bool menuMantenimiento;
        public bool menuManualUsuario;
        public bool menuVisualizadorPlanos;
        public bool menuLibrerias;
        public bool menuAutodiagnostico;
        public bool roturaHerramienta;
        public bool cambioPlaca;
        public bool progPlanificados;
        public bool herramientaPlanificada;
        public bool mantenimiento;
        public bool preparacion;
        public bool alarma;
        public bool ejecucion;
        public bool controlRepeticiones;
        public bool asignarOperaciones;
        /// <summary>
        /// Unlike the surrounding switches, notas and adminHMI are int rather than bool, so they
        /// can hold more than two states.
        /// </summary>
        public int notas;
        public int adminHMI;
        public bool ocultarParte;
        public bool avisoProcesoSinIdentificar;
        public bool verReportInciden;
    }
}
