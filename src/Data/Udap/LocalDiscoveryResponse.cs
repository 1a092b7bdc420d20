using System.Collections.Generic;

namespace Allanor.RecoveryTool.Data.Udap;

/// <summary>
/// Result of one discovery pass; the list starts empty, so callers can iterate it without a null
/// check even when no reply arrived.
/// </summary>
public class LocalDiscoveryResponse
{
    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether this instance is response received.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is response received; otherwise, <c>false</c>.
    /// </value>
    
    public bool IsResponseReceived { get; set; }

    /// <summary>
    /// Gets or sets the local discovered items.
    /// </summary>
    /// <value>
    /// The local discovered items.
    /// </value>
    public List<LocalDiscoveredItem> LocalDiscoveredItems { get; set; } = new List<LocalDiscoveredItem>();
    #endregion
}
