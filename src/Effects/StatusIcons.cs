// Gives a bespoke status an icon of its own, instead of borrowing one.
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>
/// Apply calls Load, which builds a sprite from an embedded PNG named after the status; a missing
/// resource or any exception leaves the preset's current icon in place.
/// </summary>
public static class StatusIcons
{
    // Replaces the borrowed icon with the embedded one for this status, sized like the source's.
    public static void Apply(StatusPreset preset, string name, StatusPreset source)
    {
        try
        {
            // The source icon is passed so the new sprite copies its pixelsPerUnit and draws at
            // the same size.
            var icon = Load(name, source.icon);
            if (icon == null) return;

            preset.icon = icon;
            // The alternate icon is replaced only when the source has one, and then the same
            // sprite serves both.
            if (source.alternateIcon != null) preset.alternateIcon = icon;
        }
        catch (Exception e)
        { Plugin.Log.LogWarning($"[me] no icon for {name}, keeping {source.name}'s: {e.Message}"); }
    }

    private static Sprite Load(string name, Sprite like)
    {
        using var stream = typeof(StatusIcons).Assembly
            .GetManifestResourceStream($"CreatureDiscomforts.assets.status.{name}.png");
        if (stream == null) return null;

        // The resource is copied into memory because LoadImage takes a byte array.
        using var copy = new MemoryStream();
        stream.CopyTo(copy);

        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false); // LoadImage resizes it
        if (!ImageConversion.LoadImage(texture, copy.ToArray())) return null;
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        // This flag keeps Unity's unused-asset cleanup from freeing the texture and sprite.
        texture.hideFlags = HideFlags.DontUnloadUnusedAsset;

        // With no source sprite, 100 pixels per unit is used.
        var scale = like != null ? like.pixelsPerUnit : 100f;
        var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                                   new Vector2(0.5f, 0.5f), scale);
        sprite.name = name;
        sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return sprite;
    }
}
