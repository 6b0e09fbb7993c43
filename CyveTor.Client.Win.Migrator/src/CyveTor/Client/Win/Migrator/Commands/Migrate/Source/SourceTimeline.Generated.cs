/*
 * Immutable timeline record carrying an id, type names, a display name and order, a source type
 * and address, an update interval and text data. The constructor assigns each of its nine
 * arguments to a readonly field in order, with no validation, and the getters return them
 * unchanged.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
public partial class SourceTimeline
{
private readonly int _timelineId;
public int TimelineId { get { return _timelineId; } }
private readonly string _typeName;
public string TypeName { get { return _typeName; } }
private readonly string _displayName;
public string DisplayName { get { return _displayName; } }
private readonly int _displayOrder;
public int DisplayOrder { get { return _displayOrder; } }
private readonly string _genericTypeName;
public string GenericTypeName { get { return _genericTypeName; } }
private readonly string _sourceTypeName;
public string SourceTypeName { get { return _sourceTypeName; } }
private readonly string _sourceAddress;
public string SourceAddress { get { return _sourceAddress; } }
private readonly int _updateInterval;
public int UpdateInterval { get { return _updateInterval; } }
private readonly string _textData;
public string TextData { get { return _textData; } }

/// <summary>
/// Runs of adjacent string parameters such as genericTypeName, sourceTypeName and sourceAddress
/// mean swapped arguments still compile, so keep call sites in this order.
/// </summary>
public SourceTimeline(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName, string sourceTypeName, string sourceAddress, int updateInterval, string textData)
{
_timelineId = timelineId;
_typeName = typeName;
_displayName = displayName;
_displayOrder = displayOrder;
_genericTypeName = genericTypeName;
_sourceTypeName = sourceTypeName;
_sourceAddress = sourceAddress;
_updateInterval = updateInterval;
_textData = textData;
}
}
}
