using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using DravoTec.NetIEClient.Annotation;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation {
  /// <summary>
  /// The AnnotationObject class is the base class used to represent all annotations.
  /// </summary>
  public abstract class AnnotationObject : MarshalByRefObject, IPersistable, IDisposable, IUIObject {
    //** Constants
    /// <summary>
    /// Default thickness of the grab handle border size when the UI has been selected.
    /// </summary>
    protected const int HandleRadius = 3;

    //** Private fields
    internal Rectangle ObjectRect;		// object boundaries as set by the user
    internal Rectangle DisplayBounds;	// normalized object boundaries
    internal Rectangle BaseRectangle;	// committed object boundaries
    internal Rectangle SavedRectangle;	// previous object boundaries

    internal bool Selected;						// true if annotation is selected
    internal bool IsVisible;						// true if annotation is visible
    internal Annotations OwnerCollection;					// annotations collection reference
    internal IContainerX Container;					// pointer to the chart control
    internal object TagData;						// user data
    internal Link LinkObject;						// link to be invocated by clicking, default null
    internal AnnotationFlags AllowFlags;					// permissions

    internal Color FillColor;					// background color, default Color.Transparent
    internal Line BorderLine;						// border information, default black
    internal int PatternStyle;							// pattern style, -1 for none
    internal bool PaintBeforeFlag;					// whether to paint annotation before plot elements
    internal bool PlotAreaOnlyFlag;				// whether to bound it within the plot area only
    internal AnchorStyles AnchorStyle;				// anchoring of the annotation
    internal Brush FillBrush;
    internal Pen BorderPen;
    internal double[] AttachValues;					// logical information
    internal AttachMode AttachedMode;					// attach mode, default none
    internal StringAlignment AttachHorizontalAlign;// attach mode horizontal info, default center
    internal StringAlignment AttachVerticalAlign;// attach mode vertical info, default center
    private IUIObject externalUIObject;
    private string contextData;

    /// <summary>
    /// Paints the annotation shape.
    /// </summary>
    /// <param name="gx">graphics to paint on</param>
    /// <param name="hitTest">true when painting for hit testing</param>
    /// <param name="r">object bounds</param>
    protected abstract void IntPaint(IGraphicsEx gx,bool hitTest,Rectangle r);

    //** Protected methods

    /// <summary>
    /// Default constructor of the AnnotationObject class.
    /// </summary>
    protected AnnotationObject() {
      this.Selected=false;
      this.AttachValues=null;
      this.AllowFlags=AnnotationFlags.Selected|AnnotationFlags.Deletable;
      this.FillColor=Color.Transparent;
      this.BorderLine=new Line(ElementColor.Rich);
      this.BorderLine.Color=Color.Black;
      this.AttachedMode=AttachMode.None;
      this.IsVisible=true;
      this.PatternStyle=-1;
      this.AnchorStyle=AnchorStyles.Top|AnchorStyles.Left;
      this.AttachHorizontalAlign=this.AttachVerticalAlign=StringAlignment.Center;
    }

    /// <summary>
    /// Constructor of the AnnotationObject class
    /// </summary>
    /// <param name="rc">object bounds</param>
    protected AnnotationObject(Rectangle rc) : this() {
      this.ObjectRect=rc;
      this.RefreshBounds();
    }

    /// <summary>
    /// Rectangle in Client Units (logical pixels) within which the annotation is drawn.
    /// </summary>
    public Rectangle ObjectBounds {
      get {return this.ObjectRect;}
      set {
        this.ObjectRect=value;
        this.RefreshBounds();
      }
    }

    /// <summary>
    /// Annotation Border.
    /// </summary>
    public virtual Line Border {
      get {return this.BorderLine;}
      set {this.BorderLine=value;}
    }

    /// <summary>
    /// Annotation Color.
    /// </summary>
    public virtual Color Color {
      get {return this.FillColor;}
      set {this.FillColor=value;}
    }

    /// <summary>
    /// Left boundary of the Annotation object. The right boundary moves with it.
    /// </summary>
    public int Left {
      get {return this.DisplayBounds.Left;}
      set {this.MoveBy(value-this.DisplayBounds.Left,0,true,false);}
    }

    /// <summary>
    /// Top boundary of the Annotation object. The bottom boundary moves with it.
    /// </summary>
    public int Top {
      get {return this.DisplayBounds.Top;}
      set {this.MoveBy(0,value-this.DisplayBounds.Top,true,false);}
    }

    /// <summary>
    /// Width of the Annotation object.
    /// </summary>
    public int Width {
      get {return this.DisplayBounds.Width;}
      set {this.ResizeBy(value-this.DisplayBounds.Width,0,true,HitFlag.SizeRight,false);}
    }

    /// <summary>
    /// Height of the Annotation object.
    /// </summary>
    public int Height {get{return this.DisplayBounds.Height;} set {this.ResizeBy(0,value-this.DisplayBounds.Height,true,HitFlag.SizeDown,false);}}

    /// <summary>
    /// User data associated with the annotation.
    /// </summary>
    public object Tag {get{return this.TagData;} set {this.TagData=value;}}

    /// <summary>
    /// By default moving is allowed; setting AllowMove=false results in the
    /// annotation object being pinned down.
    /// </summary>
    public bool AllowMove {
      get {return (AllowFlags & AnnotationFlags.Selected)==AnnotationFlags.Selected;}
      set {AllowFlags=AnnotationGeometry.ApplyFlag(AllowFlags,AnnotationFlags.Selected,value);}
    }

    /// <summary>
    /// By default modifying is allowed; setting AllowModify=false results
    /// in the annotation object being unmodifyable.
    /// </summary>
    public bool AllowModify {
      get {return (AllowFlags & AnnotationFlags.Modifiable)==AnnotationFlags.Modifiable;}
      set {AllowFlags=AnnotationGeometry.ApplyFlag(AllowFlags,AnnotationFlags.Modifiable,value);}
    }

    /// <summary>
    /// Sets the pattern used to fill the Annotation.
    /// </summary>
    public virtual HatchStyle Pattern {
      get {return (HatchStyle)PatternStyle;}
      set {PatternStyle=(int)value;}
    }

    /// <summary>
    /// Set to false to hide the annotation object in the chart.
    /// </summary>
    public virtual bool Visible {
      get {return IsVisible;}
      set {IsVisible=value;}
    }

    /// <summary>
    /// Rotates the annotation 90 degrees based on its center.
    /// </summary>
    /// <param name="clockWise">a direction of rotation clockWise or counter clockWise
    /// </param>
    public void Rotate(bool clockWise) {
      // A zero point tells RotateBounds to use the rectangle's centre.
      RotateBounds(clockWise,new Point(0,0));
    }

    /// <summary>
    /// Flips the annotation.
    /// </summary>
    /// <param name="horizontal">the direction of flip horizontal or vertical</param>
    public void Flip(bool horizontal) {
      // -1 tells FlipBounds to flip in place.
      FlipBounds(horizontal,-1);
    }

    /// <summary>
    /// Hyperlink to be invocated by clicking on the Annotation.
    /// </summary>
    public virtual Link Link {
      get {
        if(this.LinkObject==null) {
          this.LinkObject=new Link();
          this.LinkObject.Init(this,this.Container as ILinkHost);
        }
        return this.LinkObject;
      }
    }

    /// <summary>
    /// Whether to bound it within the plot area only. False indicates that the annotation
    /// can go outside of the plot area, default false.
    /// </summary>
    public bool PlotAreaOnly {get{return this.PlotAreaOnlyFlag;} set {this.PlotAreaOnlyFlag=value;}}

    /// <summary>
    /// Whether to paint the annotation object before plot elements show, default false.
    /// </summary>
    public bool PaintBefore {get{return this.PaintBeforeFlag;} set {this.PaintBeforeFlag=value;}}

    /// <summary>
    /// Anchor determined how object handle grow/shrink container event, default top/left.
    /// </summary>
    public AnchorStyles Anchor {
      get {return this.AnchorStyle;}
      set {
        this.AnchorStyle=value;
        // Changing the anchor always drops any attachment.
        this.Detach();
      }
    }

    /// <summary>
    /// Replaces the generic visualization code for the annotation. To subsequently reset
    /// to the normal behavior supply a null.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.ComponentModel.Browsable(false)]
    public virtual IUIObject ExternalUIObject {
      get {return this.externalUIObject;}
      set {this.externalUIObject=value;}
    }

    /// <summary>
    /// Detaches the annotation from the chart plot area.
    /// </summary>
    public void Detach() {
      SetAttach(AttachMode.None,null);
    }

    /// <summary>
    /// Attaches the annotation to a specific point placed in the world coordinate system.
    /// </summary>
    /// <param name="horizontalAlignment">horizontal alignment of the annotation with respect to the coordinate X</param>
    /// <param name="dx">x coordinate of the point</param>
    /// <param name="verticalAlignment">vertical alignment of the annotation with respect to the coordinate Y</param>
    /// <param name="dy">y coordinate of the point</param>
    public void Attach(StringAlignment horizontalAlignment,double dx,StringAlignment verticalAlignment,double dy) {
      this.AttachHorizontalAlign=horizontalAlignment;
      this.AttachVerticalAlign=verticalAlignment;
      SetAttach(AttachMode.Point,new double[2]{dx,dy});
    }

    /// <summary>
    /// Attaches the annotation to a specific point placed in the world coordinate system.
    /// The annotation will be aligned on its center with this point.
    /// </summary>
    /// <param name="dx">x coordinate of the point</param>
    /// <param name="dy">y coordinate of the point</param>
    public void Attach(double dx,double dy) {
      this.AttachHorizontalAlign=this.AttachVerticalAlign=StringAlignment.Center;
      this.SetAttach(AttachMode.Point,new double[2]{dx,dy});
    }

    /// <summary>
    /// Attaches the annotation to the chart plot area.
    /// </summary>
    /// <param name="dxLeft">left coordinate</param>
    /// <param name="dyTop">top coordinate</param>
    /// <param name="dxRight">right coordinate</param>
    /// <param name="dyBottom">bottom coordinate</param>
    public void Attach(double dxLeft,double dyTop,double dxRight,double dyBottom) {
      this.SetAttach(AttachMode.Elastic,new double[4]{dxLeft,dyTop,dxRight,dyBottom});
    }

    /// <summary>
    /// Recalculates the position of an attached annotation and repaints it.
    /// </summary>
    public void Refresh() {
      if(this.AttachedMode!=AttachMode.None) {
        // A zero-to-zero zoom re-places the annotation without scaling it.
        this.ApplyZoom(new Point(0,0),new Point(0,0));
      }
      this.Invalidate();
    }

    //** Internal methods

    internal Size Size {
      get {return new Size(DisplayBounds.Right-DisplayBounds.Left,DisplayBounds.Bottom-DisplayBounds.Top);}
    }

    internal Point Position {
      get {return new Point(DisplayBounds.Left,DisplayBounds.Top);}
    }

    /// <summary>
    /// Converts the current pixel rectangle into logical values in AttachValues; if the container
    /// cannot solve the conversion, the annotation falls back to unattached.
    /// </summary>
    internal void UpdateAttachedPosition() {
      int xx=0,yy=0;
      switch(this.AttachedMode) {
        case AttachMode.None             :
          return;
        case AttachMode.Point            :
          {
            // The anchor pixel depends on alignment; for example, Center on X=10, Right=30 gives
            // 20.
            switch(this.AttachHorizontalAlign) {
              case StringAlignment.Near      : {xx=ObjectRect.X; break;}
              case StringAlignment.Center    : {xx=(ObjectRect.X+ObjectRect.Right)/2; break;}
              case StringAlignment.Far       : {xx=ObjectRect.Right; break;}
            }
            switch(this.AttachVerticalAlign) {
              case StringAlignment.Near      : {yy=ObjectRect.Y; break;}
              case StringAlignment.Center    : {yy=(ObjectRect.Y+ObjectRect.Bottom)/2; break;}
              case StringAlignment.Far       : {yy=ObjectRect.Bottom; break;}
            }
            if(!this.Container.SolveAttach(AttachOperation.PixelToLogical,ref xx,ref yy,ref this.AttachValues[0],ref this.AttachValues[1])) {
              this.AttachedMode=AttachMode.None;
            }
            return;
          }
        case AttachMode.Elastic          :
          {
            // Elastic mode stores the top-left corner in values 0 and 1 and the bottom-right
            // corner in values 2 and 3.
            xx=ObjectRect.Left; yy=ObjectRect.Top;
            if(!this.Container.SolveAttach(AttachOperation.PixelToLogical,ref xx,ref yy,ref this.AttachValues[0],ref this.AttachValues[1])) {
              this.AttachedMode=AttachMode.None;
              return;
            }
            xx=ObjectRect.Right; yy=ObjectRect.Bottom;
            if(!this.Container.SolveAttach(AttachOperation.PixelToLogical,ref xx,ref yy,ref this.AttachValues[2],ref this.AttachValues[3])) {
              this.AttachedMode=AttachMode.None;
            }
            return;
          }
      }
    }

    /// <summary>
    /// Reverse of UpdateAttachedPosition: maps the logical values back to pixels. On a failed
    /// conversion rcBounds is returned unchanged.
    /// </summary>
    internal Rectangle ComputeAttachedRect(Rectangle rcBounds) {
      int xx=0,yy=0,right=0,bottom=0;
      switch(this.AttachedMode) {
        case AttachMode.Point:
          {
            if(!this.Container.SolveAttach(AttachOperation.LogicalToPixel,ref xx,ref yy,ref this.AttachValues[0],ref this.AttachValues[1])) return rcBounds;
            switch(this.AttachHorizontalAlign) {
              case StringAlignment.Near     : {rcBounds.X=xx; break;}
              // Point mode keeps the size and places the rectangle so that its aligned point sits
              // on the pixel; for example, Center with width 20 at pixel 100 gives X=90.
              case StringAlignment.Center   : {rcBounds.X=xx-rcBounds.Width/2; break;}
              case StringAlignment.Far      : {rcBounds.X=xx-rcBounds.Width; break;}
            }
            switch(this.AttachVerticalAlign) {
              case StringAlignment.Near        : {rcBounds.Y=yy; break;}
              case StringAlignment.Center      : {rcBounds.Y=yy-rcBounds.Height/2; break;}
              case StringAlignment.Far         : {rcBounds.Y=yy-rcBounds.Height; break;}
            }
            break;
          }
        case AttachMode.Elastic:
          {
            if(!this.Container.SolveAttach(AttachOperation.LogicalToPixel,ref xx,ref yy,ref this.AttachValues[0],ref this.AttachValues[1])) return rcBounds;
            if(!this.Container.SolveAttach(AttachOperation.LogicalToPixel,ref right,ref bottom,ref this.AttachValues[2],ref this.AttachValues[3])) return rcBounds;
            // Elastic mode takes its size from the two solved corners, so it can come out negative
            // if the axes are inverted.
            rcBounds.X=xx; rcBounds.Y=yy; rcBounds.Width=right-xx; rcBounds.Height=bottom-yy;
            break;
          }
      }
      return rcBounds;
    }

    internal void SwapValues(ref int x,ref int y) {
      int tmp=y;
      y=x;
      x=tmp;
    }

    internal void DrawHandles(IGraphicsEx gx,Rectangle r) {
      this.DrawHandles(gx,r,HandleRadius);
    }

    /// <summary>
    /// Draws eight square handles of side 2*size clockwise from the top-left corner. The odd-pixel
    /// remainder goes into the second step, so the last handle lands exactly on Right and Bottom;
    /// for example, width 7 steps by 3 and then 4.
    /// </summary>
    internal void DrawHandles(IGraphicsEx gx,Rectangle r,int size) {
      int width=r.Width/2,height=r.Height/2;
      int width1=width+r.Width%2, height1=height+r.Height%2;

      r.Y=r.Top-size; r.X=r.Left-size; r.Width=2*size; r.Height=2*size;
      gx.FillRectangle(Brushes.Black,r); r.Offset(width,0);
      gx.FillRectangle(Brushes.Black,r); r.Offset(width1,0);
      gx.FillRectangle(Brushes.Black,r); r.Offset(0,height);
      gx.FillRectangle(Brushes.Black,r); r.Offset(0,height1);
      gx.FillRectangle(Brushes.Black,r); r.Offset(-width1,0);
      gx.FillRectangle(Brushes.Black,r); r.Offset(-width,0);
      gx.FillRectangle(Brushes.Black,r); r.Offset(0,-height1);
      gx.FillRectangle(Brushes.Black,r);
    }

    internal void RefreshBounds() {
      this.CommitBounds(true);
    }

    /// <summary>
    /// ObjectRect keeps its signed (possibly flipped) extent. BaseRectangle is the committed copy
    /// and DisplayBounds the normalized copy used for layout and hit testing.
    /// </summary>
    protected virtual void CommitBounds(bool reAttach) {
      if(reAttach) {
        if(this.AttachedMode!=AttachMode.None) {
          // Re-attaching needs the container's coordinate solver, so before the annotation is
          // owned the logical values are left as they are.
          if(this.Container!=null) {
            this.UpdateAttachedPosition();
          }
        }
      }
      this.BaseRectangle=this.ObjectRect;
      this.DisplayBounds=this.NormalizeRectangle(this.ObjectRect);
    }

    /// <summary>
    /// Turns negative extents positive while keeping the covered area; for example, X=50, Width=-20
    /// becomes X=30, Width=20.
    /// </summary>
    internal Rectangle NormalizeRectangle(Rectangle rc) {
      if(rc.Width<0) {int tmp=rc.Width; rc.Width=-tmp; rc.X+=tmp;}
      if(rc.Height<0) {int tmp=rc.Height; rc.Height=-tmp; rc.Y+=tmp;}
      return rc;
    }

    internal Brush CreateFillBrush() {
      // A hatch pattern uses the border colour as its foreground and the fill colour as its
      // background.
      if(this.PatternStyle!=-1) return new HatchBrush((HatchStyle)this.PatternStyle,this.BorderLine.Color,this.FillColor);
      return new SolidBrush(this.FillColor==Color.Transparent ? Color.Empty : this.FillColor);
    }

    internal Pen CreateBorderPen() {
      if(BorderLine.Color==Color.Transparent) return new Pen(Color.Transparent);
      Pen pen=BorderLine.CreatePen(Color.Empty);
      pen.Alignment=PenAlignment.Inset;
      return pen;
    }

    /// <summary>
    /// A missing coordinate array is created at the size the mode needs (2 or 4). Only then is the
    /// current pixel position solved into it; given coordinates are kept and the bounds just
    /// re-committed.
    /// </summary>
    internal void SetAttach(AttachMode mode,double[] coordinates) {
      bool reAttach=false;
      if(mode==AttachMode.None) {
        coordinates=null;
      } else if(coordinates==null) {
        switch(mode) {
          case AttachMode.Point            : {coordinates=new double[2]; break;}
          case AttachMode.Elastic          : {coordinates=new double[4]; break;}
        }
        reAttach=true;
      }
      this.AttachValues=coordinates;
      this.AttachedMode=mode;
      this.CommitBounds(reAttach);
    }

    protected virtual void Dispose(bool disposing) {
      if(FillBrush!=null) FillBrush.Dispose();
      if(BorderPen!=null) BorderPen.Dispose();
    }

    protected virtual AttachMode ObjectAttachMode {
      get {
        return this.AttachedMode;
      }
    }

    protected virtual double[] GetObjectAttachInfo() {
      return this.AttachValues;
    }

    internal virtual object GetStdAttribute(StdAttr attr, int count) {
      switch (attr) {
        case StdAttr.Color:   return this.FillColor; 
        case StdAttr.Border:   return this.BorderLine;
        case StdAttr.Enable:   return this.AllowFlags;
        case StdAttr.Link:  return this.LinkObject; 
        case StdAttr.Visible:  return this.IsVisible; 
        case StdAttr.Pattern:  return this.PatternStyle;
        case StdAttr.BorderColor:  return null;
        case StdAttr.BorderWidth:  return null;
        case StdAttr.BorderStyle:  return null;
        case StdAttr.Attach:  return null;
      }
      return null;
    }

    internal virtual void SetStdAttribute(StdAttr attr, int count, object val) {
      switch (attr) {
        case StdAttr.Color:   {this.FillColor=(Color)val; return;}
        case StdAttr.Border:   {this.BorderLine=(Line)val; return;}
        case StdAttr.BorderColor: {this.BorderLine.Color=(Color)val; return;}
        case StdAttr.BorderWidth: {this.BorderLine.Width=(int)val; return;}
        case StdAttr.BorderStyle: {this.BorderLine.Style=(DashStyle)val; return;}
        case StdAttr.Attach:  return;
        case StdAttr.Link:  {this.LinkObject=(Link)val; return;}
        case StdAttr.Enable:  {this.AllowFlags=(AnnotationFlags)val; return;}
        case StdAttr.Visible:  {this.IsVisible=(bool)val; return;}
        case StdAttr.Pattern:  {this.PatternStyle=(int)val; return;}
      }
    }

    /// <summary>
    /// Hit test by painting: the shape is drawn in black onto a 1x1 white bitmap translated so that
    /// pos lands on its single pixel; any non-white result means the shape covers pos.
    /// </summary>
    internal virtual HitFlag HitTestPixel(Point pos) {
      Rectangle r=this.Bounds;
      if(!this.IsVisible) return HitFlag.NoHit;
      if(!r.Contains(pos)) return HitFlag.NoHit;

      Bitmap bmp=new Bitmap(1,1);
      bmp.SetPixel(0,0,Color.White);
      Graphics gfx=Graphics.FromImage(bmp);
      gfx.TranslateTransform(-pos.X,-pos.Y);
      IGraphicsEx gx=new GraphicsEx(gfx);

      // A transparent fill paints nothing inside the shape, so only the border can be hit; the pen
      // is widened to at least 5 pixels so thin outlines stay clickable.
      int w;
      if(FillColor!=Color.Transparent) {
        w=BorderLine.Width;
        FillBrush=new SolidBrush(Color.Black);
      } else {
        w=Math.Max(BorderLine.Width,5);
        FillBrush=new SolidBrush(Color.Transparent);
      }
      // These replace any brush and pen left in the fields; they are disposed and nulled below, so
      // the fields only hold objects while IntPaint runs.
      BorderPen=new Pen(Color.Black,w);

      IntPaint(gx,true,this.BaseRectangle);

      Color c=bmp.GetPixel(0,0);
      bool isFill=c.R!=255 || c.G!=255 || c.B!=255;

      FillBrush.Dispose();
      FillBrush=null;
      BorderPen.Dispose();
      BorderPen=null;

      bmp.Dispose();
      ((IDisposable)gx).Dispose();

      if(!isFill) return HitFlag.NoHit;

      // Select is always present; 17 (Move with the move cursor code) is added only when moving is
      // allowed and Modify only when modifying is allowed.
      HitFlag flag=HitFlag.Select;
      if((this.AllowFlags & AnnotationFlags.Selected)==AnnotationFlags.Selected) {
        flag|=(HitFlag)17;
      }
      if((this.AllowFlags & AnnotationFlags.Modifiable)==AnnotationFlags.Modifiable) {
        flag|=HitFlag.Modify;
      }
      return flag;
    }

    /// <summary>
    /// Tests the eight grab handles of a selected, movable annotation, starting at the top-left
    /// corner and going clockwise; each handle is a 6x6 square centred on the corner or edge
    /// midpoint.
    /// </summary>
    internal virtual HitFlag HitTest(Point pos) {
      if(!this.IsVisible) return HitFlag.NoHit;
      if(!this.Selected) return HitFlag.NoHit;
      if((this.AllowFlags & AnnotationFlags.Selected)!=AnnotationFlags.Selected) return HitFlag.NoHit;

      //** adjustment points
      Rectangle r=Rectangle.Empty;
      // Width and height are halves of the signed extent, so a flipped rectangle gives negative
      // steps and the handle walk still follows the stored corners.
      int width=(this.ObjectRect.Right-this.ObjectRect.Left)/2;
      int height=(this.ObjectRect.Bottom-this.ObjectRect.Top)/2;
      int mainDiagonal=4,antiDiagonal=5;
      // When exactly one axis is flipped, the two diagonal corner flags trade places so the corner
      // codes still fit the direction the corner faces on screen.
      if((width<0 && height>0) || (width>0 && height<0)) {
        this.SwapValues(ref mainDiagonal,ref antiDiagonal);
      }

      r.Y=this.ObjectRect.Top-HandleRadius; r.X=this.ObjectRect.Left-HandleRadius; r.Width=2*HandleRadius; r.Height=2*HandleRadius;
      if(r.Contains(pos)) return (HitFlag)(1344|mainDiagonal);
      r.Offset(width,0);
      if(r.Contains(pos)) return (HitFlag)323;
      r.Offset(width,0);
      if(r.Contains(pos)) return (HitFlag)(2368|antiDiagonal);
      r.Offset(0,height);
      if(r.Contains(pos)) return (HitFlag)2114;
      r.Offset(0,height);
      if(r.Contains(pos)) return (HitFlag)(2624|mainDiagonal);
      r.Offset(-width,0);
      if(r.Contains(pos)) return (HitFlag)579;
      r.Offset(-width,0);
      if(r.Contains(pos)) return (HitFlag)(1600|antiDiagonal);
      r.Offset(0,-height);
      if(r.Contains(pos)) return (HitFlag)1090;
      return HitFlag.NoHit;
    }

    internal virtual Rectangle Bounds {
      get {
        Rectangle r=this.DisplayBounds;
        if(this.Selected) r.Inflate(4,4);
        return r;
      }
    }

    /// <summary>
    /// Paints the shape with a fresh brush and pen disposed straight after. An uncommitted drag
    /// also gets an outline. When a link, an external UI object or a collection event is present,
    /// the graphics' current object is switched for the paint and restored afterwards.
    /// </summary>
    internal virtual void Paint(IGraphicsEx gx) {
      if(!this.IsVisible) return;
      object obj=null;
      bool restore=false;
      // OwnerCollection is dereferenced here, so painting requires the annotation to be owned.
      if(this.LinkObject!=null || this.externalUIObject!=null || this.OwnerCollection.HasEvent) {
        this.contextData=this.OwnerCollection.FormatCurrentIndex();
        obj=gx.CurrentObject;
        IUIObject uiObject=this.externalUIObject;
        if(uiObject==null) {uiObject=this;}
        gx.CurrentObject=uiObject;
        restore=true;
      }
      this.FillBrush=this.CreateFillBrush();
      this.BorderPen=this.CreateBorderPen();
      this.IntPaint(gx,false,this.BaseRectangle);
      this.FillBrush.Dispose(); FillBrush=null;
      this.BorderPen.Dispose(); BorderPen=null;
      if(!this.ObjectRect.Equals(this.BaseRectangle)) {
        this.PaintDragFrame(gx);
      }
      if(restore) {
        gx.CurrentObject=obj;
      }
    }

    /// <summary>
    /// Outlines the in-progress ObjectRect. On OS major version 6 and later a plain rectangle is
    /// drawn; this runs inside the window's paint, so refreshing the window here would paint again
    /// without end. Otherwise reversible screen lines are drawn, skipping any edge clipped by the
    /// client area.
    /// </summary>
    internal virtual void PaintDragFrame(IGraphicsEx gx) {
      if(!this.IsVisible) return;
      Rectangle r=this.NormalizeRectangle(this.ObjectRect);
      Control window=(Control)this.Container.Window;
      Color color=window.BackColor;
      Rectangle client=new Rectangle(0,0,window.Bounds.Width,window.Bounds.Height);
      Rectangle frame=Rectangle.Intersect(r,client);
      if(AnnotationGeometry.IsEmptyArea(frame)) return;
      if(Environment.OSVersion.Version.Major>=6) {
        gx.DrawRectangle(Pens.Black,r);
        return;
      }
      frame=window.RectangleToScreen(frame);
      if(r.X>=client.X) ControlPaint.DrawReversibleLine(new Point(frame.X,frame.Top),new Point(frame.X,frame.Bottom),color);
      if(r.Right<=client.Right) ControlPaint.DrawReversibleLine(new Point(frame.Right,frame.Top),new Point(frame.Right,frame.Bottom),color);
      if(r.Y>=client.Y) ControlPaint.DrawReversibleLine(new Point(frame.Left,frame.Y),new Point(frame.Right,frame.Y),color);
      if(r.Bottom<=client.Bottom) ControlPaint.DrawReversibleLine(new Point(frame.Left,frame.Bottom),new Point(frame.Right,frame.Bottom),color);
    }

    internal virtual void PaintHandles(IGraphicsEx gx) {
      this.DrawHandles(gx,this.DisplayBounds);
    }

    internal virtual void OnSelectionChanged(bool selected) {
    }

    internal virtual bool IsSelected() {
      return this.Selected;
    }

    /// <summary>
    /// The old area is invalidated while still selected and the new one once selected, so the
    /// enlarged selection bounds are repainted both ways.
    /// </summary>
    internal virtual void SetSelected(bool selected) {
      if(selected==this.Selected) return;
      if(this.Selected) this.Invalidate();
      this.Selected=selected;
      if(selected) this.Invalidate();
    }

    internal virtual bool CanDispatchEvent() {
      return false;
    }

    internal void MoveBy(int dx,int dy,bool commit) {
      this.MoveBy(dx,dy,commit,true);
    }

    /// <summary>
    /// Moves and resizes always start from BaseRectangle, so dx and dy are totals since the last
    /// commit, not increments.
    /// </summary>
    internal virtual void MoveBy(int dx,int dy,bool commit,bool refresh) {
      this.ObjectRect=this.BaseRectangle;
      this.ObjectRect.Offset(dx,dy);
      if(commit) this.CommitBounds(refresh);
    }

    internal void ResizeBy(int dx,int dy,bool commit,HitFlag flag) {
      this.ResizeBy(dx,dy,commit,flag,true);
    }

    internal virtual void ResizeBy(int dx,int dy,bool commit,HitFlag flag,bool refresh) {
      this.ObjectRect=this.BaseRectangle;
      // A top or left resize moves the edge and shrinks the extent by the same amount, so the
      // opposite edge stays put.
      if((flag & HitFlag.SizeUp)==HitFlag.SizeUp) {
        this.ObjectRect.Y+=dy;
        this.ObjectRect.Height-=dy;
      }
      if((flag & HitFlag.SizeDown)==HitFlag.SizeDown) {
        this.ObjectRect.Height+=dy;
      }
      if((flag & HitFlag.SizeLeft)==HitFlag.SizeLeft) {
        this.ObjectRect.X+=dx;
        this.ObjectRect.Width-=dx;
      }
      if((flag & HitFlag.SizeRight)==HitFlag.SizeRight) {
        this.ObjectRect.Width+=dx;
      }
      if(commit) {
        this.CommitBounds(refresh);
      }
    }

    /// <summary>
    /// An axsCenter of -1 means flip in place by swapping the edges, which leaves a negative
    /// extent. Otherwise the edges are mirrored about axsCenter.
    /// </summary>
    internal virtual void FlipBounds(bool horizontal,int axsCenter) {
      Rectangle r=ObjectRect;
      if(horizontal) {
        if(axsCenter!=-1) {
          ObjectRect=Rectangle.FromLTRB(r.Left,axsCenter-r.Bottom,r.Right,axsCenter-r.Top);
        } else {
          ObjectRect=Rectangle.FromLTRB(r.Left,r.Bottom,r.Right,r.Top);
        }
      } else {
        if(axsCenter!=-1) {
          ObjectRect=Rectangle.FromLTRB(axsCenter-r.Right,r.Top,axsCenter-r.Left,r.Bottom);
        } else {
          ObjectRect=Rectangle.FromLTRB(r.Right,r.Top,r.Left,r.Bottom);
        }
      }
      this.RefreshBounds();
    }

    /// <summary>
    /// An empty pos means rotate about the rounded-up centre. The rectangle is shifted to the
    /// origin, has its corners rotated 90 degrees and is shifted back.
    /// </summary>
    internal virtual void RotateBounds(bool clockWise,Point pos) {
      if(pos.IsEmpty) pos=new Point((ObjectRect.Left+ObjectRect.Right+1)/2,(ObjectRect.Top+ObjectRect.Bottom+1)/2);
      ObjectRect.Offset(-pos.X,-pos.Y);
      if(clockWise) {
        ObjectRect=Rectangle.FromLTRB(-ObjectRect.Top,ObjectRect.Left,-ObjectRect.Bottom,ObjectRect.Right);
      } else {
        ObjectRect=Rectangle.FromLTRB(ObjectRect.Top,-ObjectRect.Left,ObjectRect.Bottom,-ObjectRect.Right);
      }
      ObjectRect.Offset(pos.X,pos.Y);
      this.RefreshBounds();
    }

    internal virtual void SetBounds(Rectangle rc,bool refresh) {
      ObjectRect=rc;
      if(refresh) RefreshBounds();
    }

    internal virtual Rectangle Rectangle {
      get {return this.BaseRectangle;}
    }

    /// <summary>
    /// Grows the invalidated area by the border width so a thick border is not clipped.
    /// </summary>
    internal virtual void Invalidate() {
      if(this.Container!=null) {
        Rectangle r=this.Bounds;
        r.Inflate(BorderLine.Width,BorderLine.Width);
        this.Container.Invalidate(r);
      }
    }

    /// <summary>
    /// Called when the container changes size (oldSize to newSize) and by Refresh with two zero
    /// points to re-place an attached annotation. Returns whether the size changed.
    /// </summary>
    internal virtual bool ApplyZoom(Point newSize,Point oldSize) {
      // Kept so RestoreBounds can go back to the bounds before this call.
      this.SavedRectangle=this.ObjectRect;
      bool retVal=newSize.X!=oldSize.X || newSize.Y!=oldSize.Y;
      // While a drag is uncommitted (ObjectRect differs from BaseRectangle) the rectangle is left
      // as it is.
      if(!this.ObjectRect.Equals(this.BaseRectangle)) return retVal;
      if(AttachedMode==AttachMode.None) {
        if(retVal) {
          AnnotationGeometry.ScaleRect(ref this.ObjectRect,newSize,oldSize);
          this.CommitBounds(false);
        }
        return retVal;
      }
      // Point-attached annotations scale both width and height by newSize.X/oldSize.X; for example,
      // width 100 with newSize.X 800 and oldSize.X 400 gives 200. Elastic annotations get their size
      // from both corners.
      if(retVal && AttachedMode!=AttachMode.Elastic) {
        int width=this.ObjectRect.Width*newSize.X/oldSize.X;
        int height=this.ObjectRect.Height*newSize.X/oldSize.X;
        int center_x=(this.ObjectRect.Right+this.ObjectRect.Left)/2;
        int center_y=(this.ObjectRect.Bottom+this.ObjectRect.Top)/2;
        this.ObjectRect.X=center_x-width/2;
        this.ObjectRect.Width=width;
        this.ObjectRect.Y=center_y-height/2;
        this.ObjectRect.Height=height;
      }
      // Attached annotations take their position from the stored logical values, not from scaling;
      // placing them after the scaling keeps a point annotation's aligned point on its value.
      this.ObjectRect=this.ComputeAttachedRect(this.ObjectRect);
      this.CommitBounds(false);
      return retVal;
    }

    internal virtual void RestoreBounds() {
      this.BaseRectangle=this.ObjectRect=this.SavedRectangle;
      this.DisplayBounds=this.NormalizeRectangle(this.ObjectRect);
    }

    internal virtual AttachMode AttachedPosition {
      get {return this.AttachedMode;}
    }

    internal virtual void SetOwner(Annotations annotations) {
      this.OwnerCollection=annotations;
      if(annotations!=null) {
        this.Container=annotations.Container;
      } else {
        this.Container=null;
      }
      if(this.LinkObject != null) {
        this.LinkObject.Init(this,this.Container as ILinkHost);
      }
    }

    /// <summary>
    /// annotation custom hit test
    /// </summary>
    internal virtual HitFlag GetHitFlag(int x,int y) {
      return HitFlag.NoHit;
    }
    /// <summary>
    /// annotation custom operation
    /// </summary>
    internal virtual int ProcessCustomCommand(object param1,object param2,AnnObjCustCmd cmd) {
      return -1;
    }
    // --
    // - IPersistable interface
    // --
    void IPersistable.Serialize(bool saving,IPersistBase pers) {
      this.Serialize(saving,pers);
    }

    /// <summary>
    /// On load the attach array is reset before reading; RefreshBounds then re-commits the bounds
    /// and re-solves the logical position only if the annotation is owned.
    /// </summary>
    protected virtual void Serialize(bool saving,IPersistBase pers) {
      AnnotationGeometry.SerializeBounds(saving,pers,String.Empty,ref ObjectRect);
      AttachedMode=(AttachMode)pers.Serialize("Attached",AttachedMode,AttachMode.None);
      if(AttachedMode!=AttachMode.None) {
        if(!saving) {
          AttachValues=new double[0];
        }
        AttachValues=(double[])pers.Serialize("LogicalPosition",AttachValues,null,ObjFlags.None);
      } else AttachValues=null;
      pers.Serialize("BackColor",ref FillColor);
      BorderLine=(Line)pers.Serialize("Border",BorderLine,null,ObjFlags.None);
      AllowFlags=(AnnotationFlags)pers.Serialize("Enable",AllowFlags,AnnotationFlags.Selected|AnnotationFlags.Deletable);
      LinkObject=(Link)pers.Serialize("Link",LinkObject,null,ObjFlags.None);
      pers.Serialize("Visible",ref IsVisible,true);
      pers.Serialize("PaintBefore",ref PaintBeforeFlag,false);
      pers.Serialize("PlotAreaOnly",ref PlotAreaOnlyFlag,false);
      AnchorStyle=(AnchorStyles)pers.Serialize("Anchor",AnchorStyle,AnchorStyles.Top|AnchorStyles.Left);
      AttachHorizontalAlign=(StringAlignment)pers.Serialize("AttachHorizontal",AttachHorizontalAlign,StringAlignment.Center);
      AttachVerticalAlign=(StringAlignment)pers.Serialize("AttachVertical",AttachVerticalAlign,StringAlignment.Center);
      pers.Serialize("Pattern",ref PatternStyle,-1);
      if(!saving) {
        RefreshBounds();
      }
    }

    #region IDisposable Members

    public void Dispose() {
      Dispose(true);
    }

    #endregion

    #region IHitTestElement Members and IUIObject Members

    HitType IHitTestElement.HitType { get { return HitType.Annotation; } }
    object IHitTestElement.ContextData { get { return null; } }

    object IUIObject.GetValue(UIValue ui) {
      if (this.externalUIObject != null) {
        return externalUIObject.GetValue(ui);
      }
      switch (ui) {
        case UIValue.Link:
          // With no link but a collection event, a temporary postback link is returned so clicks
          // still reach the event.
          if (this.LinkObject == null && this.OwnerCollection.HasEvent) {
            Link eventLink = new Link();
            eventLink.Init(this, this.Container as ILinkHost);
            eventLink.PostBack = true;
            return eventLink;
          }
          return this.LinkObject;
        case UIValue.SerializableObject:
          return this.OwnerCollection;
      }
      return null;
    }

    int IUIObject.GetCommandMenu() { return -1; }
    string IUIObject.GetString(UIString ui) {
      if (this.externalUIObject != null) {
        return externalUIObject.GetString(ui);
      }
      if (ui == UIString.ContextData) {
        return this.contextData;
      }
      return null;
    }

    bool IUIObject.MouseTrack(int x, int y) { return false; }
    void IUIObject.OnCommandEvent(object sender, CommandsEventArgs ev, ref bool handled) {
      // Command id -1 is handled as a click on the annotation.
      if (ev.nID == -1) {
        this.OwnerCollection.OnClick(new AnnotationEventArgs(this));
        handled = true;
      }
    }
    #endregion
  }
}
