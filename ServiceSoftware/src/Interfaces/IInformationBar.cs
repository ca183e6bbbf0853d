/*
 * Declares a message bar exposing a Material Design snackbar queue.
 */
using MaterialDesignThemes.Wpf;

namespace ServiceSoftware.Interfaces
{
    public interface IInformationBar
	{
		ISnackbarMessageQueue CurrentQueue { get; }
		void Enqueue(string message);
	}
}
