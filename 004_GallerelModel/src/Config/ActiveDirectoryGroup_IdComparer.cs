using Gallerel.Model.Config.Comparers;

namespace Gallerel.Model.Config;

/// <summary>
/// Used to compare ActiveDirectoryGroup objects based on ActiveDirectoryGroupId.
/// </summary>
[Obsolete("Use ActiveDirectoryGroup_Id_Comparer instead", true)]
public class ActiveDirectoryGroup_IdComparer : ActiveDirectoryGroup_Id_Comparer { }
