/*
 * Immutable folder record: the constructor stores id, display name, color and key in readonly
 * fields, and the properties return them unchanged, with no null checks on the name or key.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
public partial class SourceFolder
{
private readonly int _folderId;
public int FolderId { get { return _folderId; } }
private readonly string _displayName;
public string DisplayName { get { return _displayName; } }
private readonly int _color;
public int Color { get { return _color; } }
private readonly string _key;
public string Key { get { return _key; } }

public SourceFolder(int folderId, string displayName, int color, string key)
{
_folderId = folderId;
_displayName = displayName;
_color = color;
_key = key;
}
}
}
