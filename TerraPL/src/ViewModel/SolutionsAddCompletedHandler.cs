/*
 * Delegate type for notifying that adding solutions has completed, with plain EventArgs.
 */
using System;

namespace TerraPL.ViewModel
{
    public delegate void SolutionsAddCompletedHandler(object sender, EventArgs args);
}
