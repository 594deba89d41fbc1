/*
 * Delegate type for notifying that adding problems has completed, with plain EventArgs.
 */
using System;

namespace TerraPL.ViewModel
{
    public delegate void ProblemsAddCompletedHandler(object sender, EventArgs args);
}
