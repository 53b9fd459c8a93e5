/*
 * Declares creating a WPF Window from a type, an owner handle and an optional startup parameter.
 */
using System;
using System.Windows;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

internal interface IWindowFactory
{
    Window CreateWindow(Type windowType, IntPtr owner, object startupParameter = null);
}
