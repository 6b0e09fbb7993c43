/*
 * Immutable group record holding a display name, color, two icon byte arrays, an optional folder
 * id, text data, a key and two flags. Values are set only by the constructor, so a change means
 * building a new instance, as WithoutFolder does.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
public partial class SourceGroup
{
private readonly int _groupId;
public int GroupId { get { return _groupId; } }
private readonly string _displayName;
public string DisplayName { get { return _displayName; } }
private readonly int _color;
public int Color { get { return _color; } }
/// <summary>
/// The icon arrays are stored by reference, so changing an array passed in also changes this
/// group's icon.
/// </summary>
private readonly byte[] _icon16;
public byte[] Icon16 { get { return _icon16; } }
private readonly byte[] _icon32;
public byte[] Icon32 { get { return _icon32; } }
private readonly int? _folderId;
public int? FolderId { get { return _folderId; } }
private readonly string _textData;
public string TextData { get { return _textData; } }
private readonly string _key;
public string Key { get { return _key; } }
private readonly bool _deleteWhenNotUsed;
public bool DeleteWhenNotUsed { get { return _deleteWhenNotUsed; } }
private readonly bool _skipColor;
public bool SkipColor { get { return _skipColor; } }

public SourceGroup(int groupId, string displayName, int color, byte[] icon16, byte[] icon32, int? folderId, string textData, string key, bool deleteWhenNotUsed, bool skipColor)
{
_groupId = groupId;
_displayName = displayName;
_color = color;
_icon16 = icon16;
_icon32 = icon32;
_folderId = folderId;
_textData = textData;
_key = key;
_deleteWhenNotUsed = deleteWhenNotUsed;
_skipColor = skipColor;
}

/// <summary>
/// Copies every field except FolderId, which becomes null; the current instance is left as it is.
/// </summary>
public SourceGroup WithoutFolder()
{return new SourceGroup(GroupId, DisplayName, Color, Icon16, Icon32, null, TextData, Key, DeleteWhenNotUsed, SkipColor);}
}
}
