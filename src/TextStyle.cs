/*
 * Copies a UI Text's font settings and its Outline and Shadow effect values into plain fields, and
 * writes them back to any Text. ReadFrom fills the fields from a Text and SetTo applies them. From
 * and Set are static shortcuts for those two directions, so a style can be carried from one label
 * to another.
 */
using UnityEngine;
using UnityEngine.UI;


// Font settings option object
public class TextStyle
{
	public TextStyle(Text _target){ReadFrom (_target);}
	public TextStyle(){}
	public void ReadFrom(Text _target)
	{
		// A null target leaves every field at its current value, which for a new instance are the
		// defaults declared below.
		if(_target != null)
		{
			FontFamily = _target.font;
			FontColor = _target.color;
			FontSize = _target.fontSize;
			Aligment = _target.alignment;
			Style = _target.fontStyle;
			BestFit = _target.resizeTextForBestFit;
			MinFitSize = _target.resizeTextMinSize;
			MaxFitSize = _target.resizeTextMaxSize;

			// Both are looked up by exact type name, since Outline derives from Shadow and a typed
			// lookup of Shadow can return an Outline.
			Shadow sTemp = _target.gameObject.GetComponent("Shadow") as Shadow;
			Outline oTemp = _target.gameObject.GetComponent("Outline") as Outline;
			
			Component[] all = _target.GetComponents<Component>();
			// Scans every component, so when an object carries several effects of one type the
			// last match wins.
			foreach(var c in all)
			{
				if(c.GetType().Name == "Shadow") sTemp = c as Shadow;
				if(c.GetType().Name == "Outline") oTemp = c as Outline;
			}
			
			if(oTemp != null)
			{
				OutlineColor = oTemp.effectColor;
				OutlineSize = oTemp.effectDistance;
				OutlineUseTextAlpha = oTemp.useGraphicAlpha;
			}
			else
			{
				// Without an Outline, black, a zero offset and text alpha on are stored.
				OutlineColor = Color.black;
				OutlineSize = new Vector2(0,0);
				OutlineUseTextAlpha = true;
			}
			
			if(sTemp != null)
			{
				ShadowColor = sTemp.effectColor;
				ShadowSize = sTemp.effectDistance;
				ShadowUseTextAlpha = sTemp.useGraphicAlpha;
			}
			else
			{
				ShadowColor = Color.black;
				ShadowSize = new Vector2(0,0);
				ShadowUseTextAlpha = true;
			}
		}
	}
	
	public void SetTo(Text _target)
	{
		if(_target == null) return;
		_target.font = FontFamily;
		_target.color = FontColor;
		_target.fontSize = FontSize;
		_target.alignment = Aligment;
		_target.fontStyle = Style;
		_target.resizeTextForBestFit = BestFit;
		_target.resizeTextMinSize = MinFitSize;
		_target.resizeTextMaxSize = MaxFitSize;
		
		Component[] all = _target.GetComponents<Component>();
		Shadow sTemp = _target.gameObject.GetComponent("Shadow") as Shadow;
		Outline oTemp = _target.gameObject.GetComponent("Outline") as Outline;
		foreach(var c in all)
		{
			if(c.GetType().Name == "Shadow") sTemp = c as Shadow;
			if(c.GetType().Name == "Outline") oTemp = c as Outline;
		}
		
		// SetTo leaves the target with both an Outline and a Shadow, adding each one that is
		// absent, even when the stored sizes are zero.
		if(oTemp == null) oTemp = _target.gameObject.AddComponent<Outline>();
		if(sTemp == null) sTemp = _target.gameObject.AddComponent<Shadow>();
		
		oTemp.effectColor = OutlineColor;
		oTemp.effectDistance = OutlineSize;
		oTemp.useGraphicAlpha = OutlineUseTextAlpha;
		
		sTemp.effectDistance = ShadowSize;
		sTemp.effectColor = ShadowColor;
		sTemp.useGraphicAlpha = ShadowUseTextAlpha;
	}

	public static void Set(Text _target, TextStyle _style)
	{
		// A null style leaves the target unchanged.
		if(_style != null)
		_style.SetTo (_target);
	}
	
	public static TextStyle From(Text _target)
	{
		return new TextStyle (_target);
	}
	
	
	public Font FontFamily;
	public Color FontColor = Color.white;
	/// <summary>
	/// Defaults used when no Text has been read: white, size 32, best-fit range 1 to 60.
	/// </summary>
	public int FontSize = 32;
	public TextAnchor Aligment;
	public FontStyle Style;
	
	public bool BestFit;
	public int MinFitSize = 1;
	public int MaxFitSize = 60;
	
	public Vector2 OutlineSize = new Vector2(0,0);
	public Color OutlineColor = Color.black;
	public bool OutlineUseTextAlpha = true;
	
	public Vector2 ShadowSize = new Vector2(0,0);
	public Color ShadowColor = Color.black;
	public bool ShadowUseTextAlpha = true;
}
