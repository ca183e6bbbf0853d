/*
 * Names the two focus sequence choices, ADJUST and TEST.
 */
using CommonData.Data;
using CommunicationPocos;
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace ServiceSoftware.Views.Robot
{
    public enum FocusSequence
    {
        ADJUST,
        TEST
    }

}
