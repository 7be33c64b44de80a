/*
 * Declares the delegate signature for handlers that receive PropertySpecEventArgs.
 */
using System;
using System.Drawing.Design;

namespace MainApp
{
    #region Event Handling Delegate Declarations
    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
    #endregion
}
