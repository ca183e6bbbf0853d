/*
 * Shows short messages through a Material Design snackbar queue that keeps each message for five
 * seconds.
 */
using System;
using GalvoTro.WPF.Core;
using MaterialDesignThemes.Wpf;
using ServiceSoftware.Interfaces;

namespace ServiceSoftware.Configuration
{
    class InformationBar : NotifierBase, IInformationBar
    {
        public InformationBar()
        {
            CurrentQueue = new SnackbarMessageQueue(TimeSpan.FromSeconds(5));
        }

        public ISnackbarMessageQueue CurrentQueue { get; }

        public void Enqueue(string message)
        {
	        ((SnackbarMessageQueue)CurrentQueue).Clear();
            CurrentQueue.Enqueue(message);
        }
    }
}
