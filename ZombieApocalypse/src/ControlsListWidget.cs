/*
 * Builds the rows of a controls menu, each a container widget whose Populate discards its
 * children, rebuilds them and sets its own height. A key-binding row swaps between showing the
 * current binding and a pulsing prompt while it waits for a key. A title row draws an underline. A
 * checkbox row draws a tick whenever its predicate returns true. A slider row wraps a bar over the
 * mouse rotation sensitivity range. Row layouts are measured from the parent's width, so rows must
 * be attached to a parent before Populate runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
  public class ControlListItemWidget : WidgetContainer
  {
    public delegate bool IsHidden();
    /// <summary>
    /// Optional predicate stored with every row type.
    /// </summary>
    public IsHidden IsHiddenFunc;
  }

  public class ControlBindingWidget : ControlListItemWidget
  {
    public InputFunction InputFunction;

    private string Caption;
    private bool ListeningForInput;
    private WidgetText PressAKey;
    private float Pulse;

    public ControlBindingWidget(InputFunction inputFunction, string caption)
    {
      InputFunction = inputFunction;
      Caption = caption;
    }

    public override void Populate()
    {
      DeleteAllChildren();

      // Row height scales 48 units by the coordinate converter. Each child is centred vertically
      // with height / 2 minus half the child's own height.
      float height = 48 * GameImpl.Instance.OldCoordinateConverter;

      WidgetText captionText = new WidgetText(Caption + ":", Widget.StyleType.Default);
      captionText.Justify = GameStringUtil.Justify.Right;
      // Right-aligns the caption so it ends DefaultSpacing left of the parent's centre; the
      // binding icon or prompt then starts at the caption's right edge plus DefaultSpacing, which
      // is the centre.
      captionText.LocalOffset = new Vector2(Parent.Size.X * 0.5f - Widget.DefaultSpacing - captionText.Size.X, height * 0.5f - captionText.Size.Y * 0.5f);
      AddChild(captionText);

      if (ListeningForInput)
      {
        PressAKey = new WidgetText(GameImpl.Translate("HUD_PressAKey"), Widget.StyleType.Outline);
        PressAKey.LocalOffset = new Vector2(captionText.Right() + Widget.DefaultSpacing, height * 0.5f - PressAKey.Size.Y * 0.5f);

        AddChild(PressAKey);
      }
      else
      {
        WidgetButtonIcon inputWidget = new WidgetButtonIcon(InputFunction);
        inputWidget.NeverPad = true;
        inputWidget.LocalOffset = new Vector2(captionText.Right() + Widget.DefaultSpacing, height * 0.5f - inputWidget.Size.Y * 0.5f);
        AddChild(inputWidget);

        string text = Input.Instance.GetInputName(InputFunction, inputWidget.NeverPad);
        // When the input has no name, only the icon is shown.
        if (text != null)
        {
          WidgetText textWidget = new WidgetText(text, Widget.StyleType.Default);
          textWidget.LocalOffset = new Vector2(inputWidget.Right() + Widget.DefaultSpacing, height * 0.5f - textWidget.Size.Y * 0.5f);
          AddChild(textWidget);
        }
      }

      Size.Y = height;
    }

    public override bool IsSelectable()
    {
      return true;
    }

    /// <summary>
    /// Resets the pulse and repopulates so the binding icon is replaced by the prompt.
    /// </summary>
    public void StartListeningForInput()
    {
      ListeningForInput = true;
      Pulse = 0;
      Populate();
    }

    public void StopListeningForInput()
    {
      ListeningForInput = false;
      Populate();
    }

    public override void Update()
    {
      if (PressAKey != null)
      {
        // Pulse accumulates frame time. Math.Cos(Pulse * π) * 0.5 + 0.5 gives a blend factor of 1
        // at Pulse 0, 0 at Pulse 1 and 1 again at Pulse 2. The text and outline therefore cycle
        // between white and black every 2 units of Pulse.
        Pulse += GameImpl.FrameTime;

        PressAKey.TextCol =
        PressAKey.BackgroundOutlineCol = MathUtil.Lerp(Color.White, Color.Black, (float)Math.Cos(Pulse * Math.PI * 2 * 0.5f) * 0.5f + 0.5f);
      }

      base.Update();
    }
  }

  public class ControlsTitle : ControlListItemWidget
  {
    private string Caption;

    public ControlsTitle(string caption)
    {
      Caption = caption;
    }

    public override void Populate()
    {
      DeleteAllChildren();

      float textSpacing = 32 * GameImpl.Instance.OldCoordinateConverter;

      float height = 48 * GameImpl.Instance.OldCoordinateConverter;

      WidgetText captionText = new WidgetText(Caption, Widget.StyleType.Default);
      // Centred on the row's own width, not the parent's, and pushed down by textSpacing so the
      // caption sits in the lower part of the taller row.
      captionText.LocalOffset = new Vector2(Size.X * 0.5f - captionText.Size.X * 0.5f, textSpacing + height * 0.5f - captionText.Size.Y * 0.5f);
      AddChild(captionText);

      Size.Y = height + textSpacing;
    }

    public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
    {
      base.Draw(spriteBatch, offset, tint);

      // Draws a 1-pixel white line across the full width at the row's bottom edge.
      Widget.DrawRect(spriteBatch, new Rectangle((int)(offset.X + LocalOffset.X), (int)(offset.Y + LocalOffset.Y + Size.Y), (int)Size.X, 1), Color.White);
    }
  }

  public class ControlsCheckBox : ControlListItemWidget
  {
    public delegate bool IsChecked();
    public delegate void OnChecked();

    public IsChecked IsCheckedFunc;
    public OnChecked OnCheckedFunc;

    private string Caption;
    private WidgetImage WidgetCheckBox;

    public ControlsCheckBox(string caption, IsChecked isCheckedFunc, OnChecked onCheckedFunc)
    {
      Caption = caption;
      IsCheckedFunc = isCheckedFunc;
      OnCheckedFunc = onCheckedFunc;
    }

    public override void Populate()
    {
      DeleteAllChildren();

      WidgetText captionText = new WidgetText(Caption + ":", Widget.StyleType.Default);
      // The checkbox is a square whose side equals the caption text height.
      WidgetCheckBox = new WidgetImage(Widget.VolumeIcon, new Vector2(captionText.Size.Y));

      captionText.Justify = GameStringUtil.Justify.Right;

      float height = 48 * GameImpl.Instance.OldCoordinateConverter;

      // Caption, spacing and box are measured as one group so the pair is centred on the parent
      // instead of split at its centre.
      float totalWidth = captionText.Size.X + Widget.DefaultSpacing + WidgetCheckBox.Size.X;
      captionText.LocalOffset = new Vector2(Parent.Size.X * 0.5f - totalWidth * 0.5f, height * 0.5f - captionText.Size.Y * 0.5f);
      WidgetCheckBox.LocalOffset = new Vector2(captionText.Right() + Widget.DefaultSpacing, height * 0.5f - WidgetCheckBox.Size.Y * 0.5f);

      AddChild(captionText);
      AddChild(WidgetCheckBox);

      Size.Y = height;
    }

    public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
    {
      base.Draw(spriteBatch, offset, tint);

      // The predicate is called on every draw, so the tick reflects external state without
      // repopulating; IsCheckedFunc must be set.
      if (IsCheckedFunc())
      {
        // Composes the row offset and the box's local offset so the tick lands exactly over the
        // checkbox image.
        offset += LocalOffset + WidgetCheckBox.LocalOffset;
        spriteBatch.Draw(Widget.Tick, new Rectangle((int)offset.X, (int)offset.Y, (int)WidgetCheckBox.Size.X, (int)WidgetCheckBox.Size.Y), Color.White);
      }
    }

    public override bool IsSelectable()
    {
      return true;
    }
  }

  public class ControlsSlider : ControlListItemWidget
  {
    private string Caption;
    private SliderBar SliderBar;
    private SliderBar.SetAmountFunc SetAmount;
    private SliderBar.GetAmountFunc GetAmount;

    public ControlsSlider(string caption, SliderBar.SetAmountFunc setAmount, SliderBar.GetAmountFunc getAmount)
    {
      Caption = caption;
      SetAmount = setAmount;
      GetAmount = getAmount;
    }

    public override void Populate()
    {
      DeleteAllChildren();

      WidgetText captionText = new WidgetText(Caption + ":", Widget.StyleType.Default);
      // The bar is a quarter of the parent's width and always spans the mouse rotation sensitivity
      // range, whatever the caption. It reads and writes values through the supplied delegates.
      SliderBar = new SliderBar(Parent.Size.X * 0.25f,
                                48 * GameImpl.Instance.OldCoordinateConverter,
                                GameCamera.RotationSensitivityMouseMin,
                                GameCamera.RotationSensitivityMouseMax, 
                                SetAmount, 
                                GetAmount);

      captionText.Justify = GameStringUtil.Justify.Right;

      float height = 48 * GameImpl.Instance.OldCoordinateConverter;

      // Centres the caption and bar together, as in the checkbox row.
      float totalWidth = captionText.Size.X + Widget.DefaultSpacing + SliderBar.Size.X;
      captionText.LocalOffset = new Vector2(Parent.Size.X * 0.5f - totalWidth * 0.5f, height * 0.5f - captionText.Size.Y * 0.5f);
      SliderBar.LocalOffset = new Vector2(captionText.Right() + Widget.DefaultSpacing, height * 0.5f - SliderBar.Size.Y * 0.5f);

      AddChild(captionText);
      AddChild(SliderBar);

      Size.Y = height;
    }

    public override bool IsSelectable()
    {
      return true;
    }
  }
}
