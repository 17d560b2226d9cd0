/*
 * Drives PdfSharp through reflection: PdfSharp.dll is loaded at run time from the folder of the
 * executing assembly's first module. Each wrapper derives from PdfSharpInstance, names its
 * PdfSharp type in TypeName and keeps the real object in Instance. Wrappers hand out other
 * wrappers by creating an empty one and assigning its Instance: PDFReader.Open fills a
 * PDFDocument, Pages gives PdfPages, and List gives PdfPage objects. The assembly field is static,
 * so once it is loaded every wrapper reuses it.
 */
namespace Noris.Cyvelin.General
{
  using System;
  using System.Collections.Generic;

  using System.Reflection;
  using System.Drawing;
  using System.IO;

  #region PDFSharp
  /// <summary>
  /// TypeName is read inside this base constructor, before any derived constructor body runs, so
  /// overrides must return a constant that does not depend on derived fields.
  /// </summary>
  public abstract class PdfSharpInstance
  {
    internal abstract string TypeName { get; }
    /// <summary>
    /// Shared by all wrappers. It is only loaded when still null, so a successful load happens once
    /// and later constructions skip the file check.
    /// </summary>
    protected static Assembly _Assembly = null;
    protected Type _InstType = null;

    /// <summary>
    /// Stays null when the PdfSharp type has no public parameterless constructor, unless a derived
    /// class or caller assigns it.
    /// </summary>
    internal object Instance = null;

    public PdfSharpInstance()
    {
      if (_Assembly == null)
      {
        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        path += @"\PdfSharp.dll";
        if (File.Exists(path))
          _Assembly = Assembly.LoadFrom(path);
        else
          Message.Error("Nepodařilo se najit soubor: %0", path);
      }

      // With throwOnError true, a missing type name raises TypeLoadException instead of returning
      // null.
      _InstType = _Assembly.GetType(TypeName, true);
      // The empty type array selects the parameterless constructor; GetConstructor returns null
      // when there is none, leaving IsInstance false.
      ConstructorInfo ConstructorInfo = _InstType.GetConstructor(new Type[] { });
      if (ConstructorInfo != null)
        Instance = ConstructorInfo.Invoke(null);
    }
    #region internal methods 
    ///<summary>V případě selhání vytvoření instance v konstruktoru vrací false</summary>
    internal bool IsInstance
    {
      get { return Instance != null; }
    }
    #endregion internal methods

  }

  #region PdfSharp.Pdf.IO
  public class PDFReader : PdfSharpInstance
  {
    private MethodInfo open;
    public PDFReader()
    {
      // Resolves the Open(string) overload on the PdfSharp reader type.
      open = _InstType.GetMethod("Open", new Type[] { typeof(string) });
    }
    public PDFDocument Open(string file)
    {
      PDFDocument i = new PDFDocument();
      // A null target makes this a static call. The returned PdfSharp document replaces whatever
      // Instance the PDFDocument constructor created.
      i.Instance = open.Invoke(null, new object[] { file });
      return i;
    }
    #region override
    internal override string TypeName
    {
      get { return "PdfSharp.Pdf.IO.PdfReader"; }
    }
    #endregion
  }
  #endregion PdfSharp.Pdf.IO
  #region PdfSharp.Pdf
  public class PDFDocument : PdfSharpInstance
  {
    private MethodInfo save;
    private MethodInfo close;
    private PropertyInfo propertyPages;
    public PdfPages Pages
    {
      get
      {
        PdfPages i = new PdfPages();
        // Each read builds a new PdfPages wrapper around the document's current Pages object;
        // nothing is cached.
        i.Instance = propertyPages.GetValue(Instance, null);
        return i;
      }
      set { propertyPages.SetValue(Instance, value.Instance, null); }
    }
    public PDFDocument()
    {
      // GetMethod by name alone throws AmbiguousMatchException when several Close overloads exist.
      // Any such exception is passed to Message.Error.
      try
      {
        close = _InstType.GetMethod("Close");
        save = _InstType.GetMethod("Save", new Type[] { typeof(string) });
        propertyPages = _InstType.GetProperty("Pages");
      }
      catch (Exception x)
      {
        Message.Error(x.Message);
      }
    }
    public void Save(string filename)
    {
      // Saving needs both the resolved Save(string) method and a wrapped document; the error for a
      // missing method names the loaded assembly.
      if (save != null && IsInstance)
        try
        {
          save.Invoke(Instance, new object[] { filename });
        }
        catch (Exception g)
        {
          Message.Error(g, "Chyba ukládání souboru %0", new string[] { filename });
        }
      else
        Message.Error("Nelze uložit soubor %0. Metoda Save nebyla v objektu %1 nalezena", new string[] { filename, _Assembly.FullName });
    }
    public void Close()
    {
      if (close != null && IsInstance)
        try
        {
          close.Invoke(Instance, null);
        }
        catch (Exception x)
        {
          Message.Error(x, "Chyba uzavírání PDF dokumentu");
        }
      else
        Message.Error("Metoda nenalezena");
    }
    #region class PdfPages
    public class PdfPages : PdfSharpInstance
    {
      private MethodInfo addPage;
      private MethodInfo getPage;
      private PropertyInfo Count;

      #region public Properties 
      /// <summary>
      /// Builds a snapshot: Count is read once and each index from 0 to Count-1 is fetched through
      /// the indexer. With Count 3, pages 0, 1 and 2 are wrapped; pages added later are not in the
      /// list.
      /// </summary>
      public List<PdfPage> List
      {
        get
        {
          List<PdfPage> i = new List<PdfPage>();
          int j = Convert.ToInt32(Count.GetValue(Instance, null));
          for (int u = 0; u < j; u++)
          {
            PdfPage o = new PdfPage();
            o.Instance = getPage.Invoke(Instance, new object[] { u });
            i.Add(o);
          }
          return i;
        }
      }
      #endregion public Properties
     
      public PdfPages()
      {
        // The C# indexer is compiled as get_Item, so it is looked up under that name with an int
        // parameter.
        getPage = _InstType.GetMethod("get_Item", new Type[] { typeof(int) });
        // The Add overload is matched by the PdfSharp page type taken from the shared assembly;
        // that type must exist or GetType throws.
        addPage = _InstType.GetMethod("Add", new Type[] { _Assembly.GetType("PdfSharp.Pdf.PdfPage", true) });
        Count = _InstType.GetProperty("Count");
      }
      public void AddPage(PdfPage page)
      {
        addPage.Invoke(Instance, new object[] { page.Instance });
      }
      #region override 
      internal override string TypeName
      {
        get { return "PdfSharp.Pdf.PdfPages"; }
      }
      #endregion override 
    }
    #endregion class PdfPages 
    #region override 
    internal override string TypeName
    {
      get { return "PdfSharp.Pdf.PdfDocument"; }
    }
    #endregion override 
  }



  public class PdfPage : PdfSharpInstance
  {
    #region override
    internal override string TypeName
    {
      get { return "PdfSharp.Pdf.PdfPage"; }
    }
    #endregion override
    /// <summary>
    /// Used only by the Width and Height setters to turn a number of points into a PdfSharp XUnit.
    /// </summary>
    private XUnit unit = null;
    private PropertyInfo _Width;
    private PropertyInfo _Height;
    private PropertyInfo _Orientation;

    public PdfPage()
    {
      _Height = _InstType.GetProperty("Height");
      _Width = _InstType.GetProperty("Width");
      _Orientation = _InstType.GetProperty("Orientation");
      unit = new XUnit();

    }
    #region public Properties 
    public object Orientation
    {
      get { return _Orientation.GetValue(Instance, null); }
    }

    /// <summary>
    /// The getter returns the raw PdfSharp value object, not a number, and null when there is no
    /// wrapped page or no property.
    /// </summary>
    public object Width
    {
      get
      {
        object i = null;
        if (IsInstance && _Width != null)
          i = _Width.GetValue(Instance, null);
        return i;
      }
      set
      {
        if (IsInstance && _Width != null)
        {
          // The value is passed to XUnit.FromPoint(double), so it is taken as a size in points.
          _Width.SetValue(Instance, unit.FromPoint(value), null);
        }
        else
          Message.Error("Nelze nastavit šířku dokumentu pdf knihovna nebyla nalezena");
      }
    }

    public object Height
    {
      get
      {
        object j = null;
        if (IsInstance && _Height != null)
          j = _Height.GetValue(Instance, null);
        return j;
      }
      set
      {
        if (IsInstance && _Height != null)
        {
          _Height.SetValue(Instance, unit.FromPoint(value), null);
        }
        else
          Message.Error("Nelze nastavit výšku dokumentu pdf knihovna nebyla nalezena");
      }
    }
    #endregion public Properties
  }
  #endregion PdfSharp.Pdf
  #region PdfSharp.Drawing

  // Používá se v PdfSharp.Drawing.XGraphics v DrawImage()
  public class XImage : PdfSharpInstance
  {
    /// <summary>
    /// Static and reassigned on every construction, so all XImage wrappers share the last resolved
    /// method.
    /// </summary>
    static MethodInfo FromGDIPlusimage;
    private PropertyInfo pointWidth;
    private PropertyInfo pointHeight;

    public XImage(Image image)
    {
      // The base constructor has already run, so Instance is null only when the PdfSharp XImage
      // type has no public parameterless constructor. In that case the image is built with the
      // static FromGdiPlusImage factory.
      if (Instance == null)
      {
        FromGDIPlusimage = _InstType.GetMethod("FromGdiPlusImage");
        Instance = FromGDIPlusimage.Invoke(Instance, new object[] { image });
      }
      pointWidth = _InstType.GetProperty("PointWidth");
      pointHeight = _InstType.GetProperty("PointHeight");
    }

    #region public Properties
    public object PointWidth
    {
      get
      {
        object j = null;
        if (IsInstance && pointWidth != null)
          j = pointWidth.GetValue(Instance, null);
        return j;
      }
    }

    public object PointHeight
    {
      get
      {
        object j = null;
        if (IsInstance && pointHeight != null)
          j = pointHeight.GetValue(Instance, null);
        return j;
      }
    }
    #endregion public Properties

    #region override 
    internal override string TypeName
    {
      get { return "PdfSharp.Drawing.XImage"; }
    }
    #endregion override 
  }

  public class XGraphics : PdfSharpInstance
  {
    private MethodInfo fromPDFpage;
    private MethodInfo drawImage;
    #region Constructors
    public XGraphics(PdfPage Pdfpage)
    {
      if (!IsInstance)
      {
        // The FromPdfPage overload is chosen by the runtime type of the wrapped page and invoked
        // statically.
        fromPDFpage = _InstType.GetMethod("FromPdfPage", new Type[] { Pdfpage.Instance.GetType() });

        Instance = fromPDFpage.Invoke(null, new object[] { Pdfpage.Instance });
      }
      // Only the DrawImage(XImage, int, int) overload is resolved, so coordinates are whole
      // points.
      drawImage = _InstType.GetMethod("DrawImage", new Type[] {
        _Assembly.GetType("PdfSharp.Drawing.XImage",true),typeof(int),typeof(int) });
    }
    #endregion Constructors

    /// <param name="img">PdfSharp.Drawing.XImage</param>
    /// <param name="x">souřadnice x v bodech</param>
    /// <param name="y">souřadnice y v bodech</param>
    public void DrawImage(XImage img, int x, int y)
    {
      // Exceptions from the reflective call are reported. When there is no instance or no method,
      // the call does nothing.
      try
      {
        if (IsInstance && drawImage != null)
          drawImage.Invoke(Instance, new object[] { img.Instance, x, y });
      }
      catch (Exception f)
      {
        Message.Error(f, "Chyba při volání metody DrawImage na objektu XGraphics");
      }
    }
    #region override 
    internal override string TypeName
    {
      get { return "PdfSharp.Drawing.XGraphics"; }
    }
    #endregion override 
  }
  /// <summary>
  /// XUnit
  /// </summary>
  public class XUnit : PdfSharpInstance
  {
    MethodInfo FromPointf;
    internal override string TypeName
    {
      get { return "PdfSharp.Drawing.XUnit"; }
    }
    public XUnit()
    {
      FromPointf = _InstType.GetMethod("FromPoint", new Type[] { typeof(double) });
    }
    #region public methods 
    public object FromPoint(object value)
    {
      // Passes the value as the single double argument of PdfSharp's FromPoint and returns the
      // resulting XUnit as an object.
      return FromPointf.Invoke(Instance, new object[] { value });
    }
    #endregion public methods
  }
  #endregion PdfSharp.Drawing
  #endregion PDFSharp
}
