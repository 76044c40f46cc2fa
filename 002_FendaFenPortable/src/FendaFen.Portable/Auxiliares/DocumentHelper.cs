/*
 * Declares a class whose only member is an empty public constructor.
 */
using Xamarin.Forms;

namespace FendaFen.Portable.Auxiliares
{
	public class DocumentHelper
    {
        public DocumentHelper()
        {
        }
    }
}
