/*
 * Gives Bolt's editor an icon for ZENRERIX.LandeDorV103 units: a texture loaded once from the
 * asset database, cached in a static field shared by every descriptor, and returned by both icon
 * overrides.
 */
using Ludiq;
using Bolt;
using UnityEditor;
using UnityEngine;

/// <summary>
/// Makes Bolt use this descriptor for CJ.LandeDor nodes.
/// </summary>
[Descriptor(typeof(ZENRERIX.LandeDorV103))]
public class LandeDorDescriptor : UnitDescriptor<ZENRERIX.LandeDorV103>
{
    private static Texture2D _icon;
    public LandeDorDescriptor(ZENRERIX.LandeDorV103 target) : base(target)
    {
    }

    public static Texture2D icon
    {
        get
        {
            // If the load returns null, the field stays null, so each later get tries the load
            // again.
            if (_icon == null)
            {
                _icon = AssetDatabase.LoadAssetAtPath("Assets/Belrerel/Editor/Resources/Icons/save@32x.png", typeof(Texture2D)) as Texture2D;
            }
            return _icon;
        }
        set { _icon = value; }
    }

    protected override EditorTexture DefinedIcon()
    {
        return EditorTexture.Single(icon);
    }

    protected override EditorTexture DefaultIcon()
    {
        return EditorTexture.Single(icon);
    }
}
