using Telerik.XamarinForms.DataGrid.Commands;

namespace FendaFen.Portable
{
	/// <summary>
	/// Órdenes de las tablas con el nombre que les da la aplicación: editar una celda es tocarla.
	/// </summary>
	public enum EnumCommandId
	{
		EditCell = (int)DataGridCommandId.CellTap
	}
}
