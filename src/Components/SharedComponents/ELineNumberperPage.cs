/*
 * Page-size choices for grids, where each member's value is its row count.
 */
using Microsoft.AspNetCore.Components;
using System.Dynamic;

namespace Allanor.RecoveryTool.Components.SharedComponents
{
    internal enum ELineNumberperPage
    {
        LINES_10 = 10,
        LINES_20 = 20,
        LINES_50 = 50,
        LINES_100 = 100,
    }
}
