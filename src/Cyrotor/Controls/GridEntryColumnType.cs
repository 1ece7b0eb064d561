/*
 * Two enums for grid-entry controls: column kinds held as one-bit flags that can be OR-combined,
 * and which corners of a shape are rounded.
 */
using Cyrotor.Interfaces;
using Cyrotor.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cyrotor.Controls
{
    [Flags]
    public enum GridEntryColumnType
    {
        Label = 0x0001,
        IntegerEdit = 0x0002,
        DecimalEdit = 0x0004,
        TextEdit = 0x0008,
        ActionDelete = 0x0010,
        ApplyToAll = 0x0100
    }

    public enum RoundedCorners
    {
        left,
        right,
        all,
        none
    }
}
