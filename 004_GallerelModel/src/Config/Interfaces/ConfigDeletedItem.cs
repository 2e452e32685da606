/*
 * Adds the IsDeleted flag and declares GetItemId abstract again, so every concrete subclass must
 * still supply it.
 */
using System;
using System.ComponentModel;

namespace Gallerel.Model.Config.Interfaces;

[Serializable]
public abstract class ConfigDeletedItem : ConfigCreatedChangedItem, IConfigDeletedItem
{
    /// <summary>
    /// DefaultValue(false) matches bool's own default, so a new item starts not deleted.
    /// </summary>
    [DefaultValue(false)] public bool IsDeleted { get; set; }

    public abstract override int? GetItemId();
}
