/*
 * Declares shared contracts for the program: interfaces, enums, small structs and one delegate,
 * none with method bodies, so all behaviour lives in the types that implement them. Types above
 * the GeometryGym.Ifc namespace block are in the global namespace. They cover content colors and
 * painting, fonts and glyph lookup, object lookup, filter decoding and writing, viewport hosting,
 * and two COM-imported native interfaces. Several interfaces build on others: for example,
 * IEncodedFont also exposes Transform and Convert, and IObjectStreamAccessor reaches IObjectSource
 * through IFilterStream. The namespace block holds IFC serialization formats and IFC enumerations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Fill and stroke each get separate gray, RGB and CMYK setters taking one, three and four decimal
/// components. A color space is set by PdfName but read back as a ColorSpaceKind.
/// </summary>
internal interface IContentColorOperators
{
	ColorSpaceKind GetFillColorSpace();
	ColorSpaceKind GetStrokeColorSpace();
	PdfName GetFillColor();
	PdfName GetStrokeColor();
	void SetFillColorSpace(PdfName colorSpace);
	void SetStrokeColorSpace(PdfName colorSpace);
	void SetFillGray(decimal gray);
	void SetFillRgb(decimal red, decimal green, decimal blue);
	void SetFillCmyk(decimal cyan, decimal magenta, decimal yellow, decimal black);
	void SetStrokeGray(decimal gray);
	void SetStrokeRgb(decimal red, decimal green, decimal blue);
	void SetStrokeCmyk(decimal cyan, decimal magenta, decimal yellow, decimal black);
}

/// <summary>
/// Members take implicit values 0 to 7, and each Clip variant sits four above its non-clipping
/// counterpart (Fill is 0 and FillClip is 4; Neither is 3 and NeitherClip is 7). Reordering would
/// change that offset.
/// </summary>
internal enum PathPaintMode
{
	Fill,
	Stroke,
	FillThenStroke,
	Neither,
	FillClip,
	StrokeClip,
	FillThenStrokeClip,
	NeitherClip
}

/// <summary>
/// The covariant T lets an IWrappedValue of a derived type be used where one of a base type is
/// expected. Implementers must also satisfy IPdfObject and IEquatable&lt;IPdfObject&gt;.
/// </summary>
internal interface IWrappedValue<out T> : IPdfObject, IEquatable<IPdfObject>
{
	T GetValue();
}

/// <summary>
/// Five int fields hidden from debugger variable windows by DebuggerBrowsable Never. As a struct it
/// is copied by value on assignment, and all five fields are zero by default.
/// </summary>
internal struct IntQuintuple
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public int FirstValue;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public int SecondValue;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public int ThirdValue;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public int FourthValue;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public int FifthValue;
}

/// <summary>
/// Any encoded font is also an IEncodingTransform and an IDocumentConverter, so it exposes
/// Transform and Convert, each returning an IEncodedFont, beside Copy.
/// </summary>
internal interface IEncodedFont : IEncodingTransform, IDocumentConverter
{
	bool IsSymbolic();
	PdfRectangle GetMetrics();
	byte[] GetRawData();
	ushort[] GetGlyphIndices();
	Glyph[] GetGlyphs();
	bool IsStandard();
	IEncodedFont Copy();
}

/// <summary>
/// TryGetOffset and TryGetObject report success through the bool and the result through the out
/// parameter. SetOffset and SetObjectFlag are the matching writers.
/// </summary>
internal interface IObjectLookup
{
	bool TryGetOffset(ObjectReference reference, out long offset);
	void SetOffset(ObjectReference reference, long offset);
	bool TryGetObject(ObjectReference reference, out ObjectEntry entry);
	void SetObjectFlag(ObjectEntry entry, bool flag);
}

/// <summary>
/// TryGetTyped constrains T to reference types implementing IPdfObject, so callers get a typed
/// result without a cast, with success reported by the bool.
/// </summary>
internal interface IObjectSource
{
	bool IsComplete();
	IPdfObject GetObject();
	bool TryGetTyped<T>(out T value) where T : class, IPdfObject;
}

internal interface IFontMetrics
{
	PdfName GetBaseFontName();
	PdfName GetEncodingName();
	PdfName GetSubtypeName();
	FontDescriptor GetFontDescriptor();
	WidthTable GetWidths();
	FontEncoding GetEncodingMap();
	CharacterMap GetCharacterMap();
	TransformMatrix GetGlyphSpace();
	double GetGlyphWidth(int glyphIndex);
	double GetGlyphHeight(int glyphIndex);
	PdfRectangle GetGlyphBounds(int glyphIndex);
	GlyphOutline GetGlyphOutline(int glyphIndex);
	GlyphOutline GetGlyphPath(int glyphIndex);
}

/// <summary>
/// Adds positioned reading to IObjectSource, with position and length as longs. Input arrives one
/// byte at a time through ProcessByte or as a block through ReadBlock, both against an
/// IFilterContext.
/// </summary>
internal interface IFilterStream : IObjectSource
{
	void SetPosition(long position);
	long GetPosition();
	long GetLength();
	void ProcessByte(byte value, IFilterContext context);
	void ReadBlock(IFilterContext context);
}

internal interface IDocumentConverter
{
	IEncodedFont Convert(FontData data);
}

/// <summary>
/// Indices is a reference-type list, so copying this struct copies the reference and both copies
/// share one list.
/// </summary>
internal struct PolygonBuffer
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public IList<int> Indices;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public devDept.Velsadex.SilhoPolygonData Polygon;
}

/// <summary>
/// The covariant T with the EntityBase constraint lets a builder of a derived entity type be passed
/// where IEntityBuilder&lt;EntityBase&gt; is expected.
/// </summary>
internal interface IEntityBuilder<out T> where T : EntityBase
{
	T Build(EntityData data, EntityLookup lookup, EntityReader.Settings settings);
}

internal enum TextEncodingPlatform
{
	Unicode,
	Macintosh,
	Iso,
	Windows
}

/// <summary>
/// FilterPredictor and CompressionMethod each hold one member at value 0, which is also their
/// default value.
/// </summary>
internal enum FilterPredictor
{
	AdaptiveFiltering
}

/// <summary>
/// Inheriting IDisposable lets a writer sit in a using block. The second GetResource overload takes
/// an existing ResourceReference alongside the value.
/// </summary>
internal interface IStreamWriter : IDisposable
{
	Stream GetStream();
	ResourceReference GetResource(IPdfObject value);
	ResourceReference GetResource(IPdfObject value, ResourceReference reference);
	ResourceReference GetCurrentResource();
	void SetVersion(decimal version);
	void Replace(ResourceReference original, ResourceReference replacement);
}

/// <summary>
/// Error and debug messages have overloads that carry an Exception; warnings take a message only.
/// </summary>
internal interface ILogger
{
	void LogError(string message);
	void LogError(string message, Exception exception);
	void LogWarning(string message);
	void LogDebug(string message);
	void LogDebug(string message, Exception exception);
}

internal interface IBlockReader
{
	IReadOnlyList<Operation> ReadOperations(int count, ByteSource input, ILogger logger);
}

/// <summary>
/// Eleven members valued 0 to 10. DeviceGray is 0, so an uninitialised ColorSpaceKind reads as
/// DeviceGray.
/// </summary>
internal enum ColorSpaceKind
{
	DeviceGray,
	DeviceRGB,
	DeviceCMYK,
	CalGray,
	CalRGB,
	Lab,
	ICCBased,
	Indexed,
	Pattern,
	Separation,
	DeviceN
}

internal interface IValueHolder
{
	bool HasValue();
	object GetValue();
	void ResetValue();
}

/// <summary>
/// The contravariant T lets a renderer for a base type be used where a renderer for a derived type
/// is expected.
/// </summary>
internal interface IRenderer<in T>
{
	void Render(T target, IObjectSource source, RenderSettings settings);
}

internal enum PdfAConformance
{
	None,
	PdfA1B,
	PdfA1A,
	PdfA2B,
	PdfA2A
}

internal interface IIterable<T> : IValueProvider
{
	ItemEnumerator<T> GetEnumerator();
}

/// <summary>
/// The handler returns void, so invoking a multicast DrawSceneHandler yields no combined result.
/// </summary>
internal delegate void DrawSceneHandler(devDept.Velsadex.Workspace.DrawSceneParams data);

internal interface IValueProvider
{
	IValueHolder GetValueHolder();
}

/// <summary>
/// Unknown is last at value 9, so a default FormFieldKind is PushButton (0), not Unknown.
/// </summary>
internal enum FormFieldKind
{
	PushButton,
	Checkboxes,
	Checkbox,
	RadioButtons,
	RadioButton,
	Text,
	ComboBox,
	ListBox,
	Signature,
	Unknown
}

/// <summary>
/// Member names are lowercase, so ToString on a value yields lowercase text such as "ball".
/// </summary>
internal enum ToolKind
{
	ball,
	bull,
	flat,
	drill,
	generic
}

/// <summary>
/// A double Scale paired with an int Count, both hidden from debugger windows and both zero by
/// default.
/// </summary>
internal struct ScaledValue
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal double Scale;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal int Count;
}

/// <summary>
/// Each flag is a distinct bit within a byte, and flags combine with bitwise OR: PaletteUsed |
/// ColorUsed gives 3, and all three set gives 7. Because None is 0, HasFlag(None) is true for every
/// value.
/// </summary>
[Flags]
internal enum ImageFlags : byte
{
	None = 0,
	PaletteUsed = 1,
	ColorUsed = 2,
	AlphaChannelUsed = 4
}

internal interface IDecodeStrategy : IDecoderFactory
{
	IReadOnlyList<IBlockDecoder> GetDecoders(DictionaryObject dictionary, IObjectStreamAccessor accessor);
}

/// <summary>
/// ComImport with InterfaceIsIUnknown means calls go through native vtable slots in declaration
/// order after the IUnknown methods. Reordering or inserting methods changes which native method
/// runs.
/// </summary>
[ComImport]
[Guid("4f62c8da-9c53-4b22-93df-927a862bbb03")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface INativeCurveBuilder : IDisposable
{
	[MethodImpl(MethodImplOptions.InternalCall)]
	void MoveTo([In] float x, [In] float y);
	/// <summary>
	/// The twelve floats form four x, y, z points.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void CurveTo([In] float x1, [In] float y1, [In] float z1, [In] float x2, [In] float y2, [In] float z2, [In] float x3, [In] float y3, [In] float z3, [In] float x4, [In] float y4, [In] float z4);
	[MethodImpl(MethodImplOptions.InternalCall)]
	void ArcTo([In] float x, [In] float y, [In] float radiusX, [In] float radiusY, [In] float rotation, [In] float sweep, [In] float direction);
}

/// <summary>
/// TryGetGlyph and TryGetGlyphWidth each come as a pair. One form of each also takes a Func&lt;int,
/// int?&gt; mapper, whose nullable result allows it to return no value for a code.
/// </summary>
internal interface IGlyphLookup
{
	WidthTable GetWidthTable();
	bool TryGetGlyph(int code, out PdfRectangle bounds);
	bool TryGetGlyph(int code, Func<int, int?> mapper, out PdfRectangle bounds);
	bool TryGetGlyphWidth(int code, Func<int, int?> mapper, out double width);
	bool TryGetGlyphWidth(int code, out double width);
	int GetGlyphCount();
}

/// <summary>
/// Custom is 0, A0 to A10 run 3 to 13, and Letter through Executive run 14 to 18. Values 1 and 2
/// have no name, so casting them gives unnamed values for which Enum.IsDefined returns false.
/// </summary>
internal enum PaperSize
{
	Custom = 0,
	A0 = 3,
	A1 = 4,
	A2 = 5,
	A3 = 6,
	A4 = 7,
	A5 = 8,
	A6 = 9,
	A7 = 10,
	A8 = 11,
	A9 = 12,
	A10 = 13,
	Letter = 14,
	Legal = 15,
	Ledger = 16,
	Tabloid = 17,
	Executive = 18
}

/// <summary>
/// Because ICollectionWriter extends IElementSource, every writer also exposes both GetElements
/// overloads.
/// </summary>
internal interface ICollectionWriter<T> : IElementSource<T>
{
	void Add(T item);
	void Insert(T item);
	void Clear();
	void AddRange(IEnumerable<T> items);
}

internal interface IEncodingTransform
{
	IEncodedFont Transform(IEncodedFont font);
}

/// <summary>
/// Declares its own Dispose without inheriting IDisposable, so a using statement cannot take an
/// IViewportHost-typed value directly. RenderContext is its only property.
/// </summary>
internal interface IViewportHost
{
	bool ParentExists();
	System.Drawing.Color GetForeColor();
	System.Drawing.Color ParentBackColor();
	void DoubleBuffered(bool value);
	void ManageToolTip(string text);
	void EnableToolTip(bool enable);
	void AddMessageFilter();
	void RemoveMessageFilter();
	bool IsDesignMode();
	System.Drawing.Point PointToScreenControl(System.Drawing.Point point);
	void ClipCursor(System.Drawing.Rectangle bounds);
	void HideCursor(bool hide);
	bool PreFilterMessage(int message, IntPtr wParam);
	Stream LoadPickCursor();
	bool IsErrorInPaint();
	void SetParentHandle(IntPtr handle);
	IntPtr WndProcMouse3D(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled);
	devDept.Graphics.RenderContextBase RenderContext { get; set; }
	void LoadCursors();
	void InitializeViewports();
	void Dispose();
}

internal interface ICharacterMapper
{
	bool HasMapping();
	string GetName();
	bool TryMapCharacter(char character, out PdfRectangle bounds);
	bool TryGetCharWidth(char character, out double width);
	FontEncoding GetEncoding();
	/// <summary>
	/// CanBeNull marks that reference may be passed as null. MapToCode returns a single byte per
	/// char.
	/// </summary>
	ResourceReference ResolveMapping(IStreamWriter writer, [CanBeNull] ResourceReference reference);
	byte MapToCode(char character);
}

internal interface IBlockDecoder
{
	bool IsComplete();
	byte[] DecodeBlock(IReadOnlyList<byte> input, DictionaryObject parameters, int index);
}

internal interface IStateTransformer
{
	RenderState Transform(DictionaryObject dictionary, TransformMatrix matrix, RenderState state);
}

internal interface IIndexMapper
{
	int MapIndex(int index);
}

internal interface IStreamConsumer
{
	void WriteContent(Stream stream);
}

/// <summary>
/// GetColorSpace returns a nullable ColorSpaceKind, so a missing color space stays distinct from
/// DeviceGray, the enum's zero value.
/// </summary>
internal interface IPageInfo
{
	PdfRectangle GetBounds();
	int GetSampleCount();
	int GetPageCount();
	ColorSpaceKind? GetColorSpace();
	int GetBitsPerComponent();
	IReadOnlyList<byte> GetRawBytes();
	ImageFilter GetFilter();
	bool HasTransparency();
	IReadOnlyList<decimal> GetDecodeArray();
	bool IsInline();
	bool HasMask();
	ResourceSet GetResources();
	bool TryGetSampleData(out IReadOnlyList<byte> data);
	bool TryGetRawData(out byte[] data);
}

internal interface IResourceProvider
{
	ResourceStore CreateProvider(DictionaryObject dictionary);
}

internal interface IGraphicsPainter
{
	IContentColorOperators GetColorOperators();
	GraphicsState GetGraphicsState();
	void SetCurrentState(GraphicsState state);
	PathContext GetCurrentContext();
	int GetSaveDepth();
	void SaveState();
	void RestoreState();
	void SetContentSource(ByteSource source);
	void ApplyOperands(IReadOnlyList<IPdfObject> operands);
	void SetFontName(PdfName name);
	void BeginText();
	GraphicsState? GetPendingState();
	void EndText();
	void SetStrokeAdjustment(bool enabled);
	void ShowGlyphs(TextRun text, bool advance);
	void ShowGlyphsWithOffset(TextRun text, bool advance);
	void MoveToPoint(double x, double y);
	void BezierTo(double x1, double y1, double x2, double y2, double x3, double y3);
	/// <summary>
	/// This overload takes two points where the other BezierTo takes three.
	/// </summary>
	void BezierTo(double x2, double y2, double x3, double y3);
	void LineTo(double x, double y);
	void AppendRectangle(double x, double y, double width, double height);
	void ClosePath();
	void StrokePath();
	void DrawXObject(PdfName name, PdfName subtype, DictionaryObject dictionary);
	void FillPath();
	void SetExtendedState(PdfName name);
	void ClipPath();
	void SetResources(IReadOnlyDictionary<PdfName, IPdfObject> resources);
	void DrawInlineImage(IReadOnlyList<byte> data);
	void ShowSpacedText(TextRun text);
	void SetCharacterSpacing(decimal spacing);
	void SetLineCap(LineCapStyle cap);
	void SetRenderingIntent(RenderingIntent intent);
	void SetLineJoin(LineJoinStyle join);
	void SetLineWidth(decimal width);
	void SetMiterLimit(decimal limit);
	void CloseAndStroke();
	void SetFont(PdfName name, double size);
	void SetTextRise(double rise);
	void SetHorizontalScaling(double scale);
	void SetPaintMode(PathPaintMode mode);
	void SetTextLeading(double leading);
	void SetWordSpacing(double spacing);
	void SetDashPattern(double[] pattern);
	void SetFlatness(double flatness);
}

/// <summary>
/// LineCapStyle and LineJoinStyle each have three members valued 0 to 2, so Butt and Miter are
/// their defaults.
/// </summary>
internal enum LineCapStyle
{
	Butt,
	Round,
	ProjectingSquare
}

internal interface ICountProvider
{
	int GetCount();
}

internal interface IGlyphMetricsProvider
{
	GlyphOutline GetGlyphOutline(int glyphIndex);
	GlyphOutline GetGlyphPath(int glyphIndex);
}

/// <summary>
/// No member has value 0, so default(FontFormat) matches neither Type1 nor Type2.
/// </summary>
internal enum FontFormat
{
	Type1 = 1,
	Type2 = 2
}

internal interface IKeyDeriver
{
	byte[] DeriveKey(EncryptionDictionary dictionary, double revision, EncryptionSettings settings);
}

internal interface IResourceResolver
{
	IPdfObject ResolveObject(ObjectReference reference, IPdfObject fallback);
}

internal interface ISelectionModeOwner
{
	devDept.Velsadex.selectionFilterType SelectionMode { get; set; }
	void ResetSelectionMode();
}

internal interface IFlushable
{
	void Flush();
}

internal interface IHeaderWriter
{
	void WriteHeader(Stream stream, DocumentVersion version, HeaderOptions options, byte[] firstData, byte[] secondData);
}

/// <summary>
/// The same vtable rule as INativeCurveBuilder applies. Each property accessor and method takes a
/// slot in declaration order, so members must not be reordered or inserted.
/// </summary>
[ComImport]
[Guid("A22AC519-8300-48a0-BEF4-F1BE8737DBA4")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IManipulationProcessor : System.Runtime.InteropServices.ComTypes.IConnectionPointContainer
{
	ManipulationKinds SupportedManipulations
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		set;
	}
	float PivotPointX
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		set;
	}
	float PivotPointY
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		set;
	}
	float PivotRadius
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		set;
	}
	[MethodImpl(MethodImplOptions.InternalCall)]
	void CompleteManipulation();
	[MethodImpl(MethodImplOptions.InternalCall)]
	void ProcessDown([In] uint manipulatorId, [In] float x, [In] float y);
	[MethodImpl(MethodImplOptions.InternalCall)]
	void ProcessMove([In] uint manipulatorId, [In] float x, [In] float y);
	[MethodImpl(MethodImplOptions.InternalCall)]
	void ProcessUp([In] uint manipulatorId, [In] float x, [In] float y);
	/// <summary>
	/// The WithTime variants repeat Down, Move and Up with an extra int timestamp.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall)]
	void ProcessDownWithTime([In] uint manipulatorId, [In] float x, [In] float y, [In] int timestamp);
	[MethodImpl(MethodImplOptions.InternalCall)]
	void ProcessMoveWithTime([In] uint manipulatorId, [In] float x, [In] float y, [In] int timestamp);
	[MethodImpl(MethodImplOptions.InternalCall)]
	void ProcessUpWithTime([In] uint manipulatorId, [In] float x, [In] float y, [In] int timestamp);
	[MethodImpl(MethodImplOptions.InternalCall)]
	float GetVelocityX();
	[MethodImpl(MethodImplOptions.InternalCall)]
	float GetVelocityY();
	[MethodImpl(MethodImplOptions.InternalCall)]
	float GetExpansionVelocity();
	[MethodImpl(MethodImplOptions.InternalCall)]
	float GetAngularVelocity();
	float MinimumScaleRotateRadius
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		get;
		[MethodImpl(MethodImplOptions.InternalCall)]
		set;
	}
}

internal interface IElementSource<T>
{
	IEnumerable<T> GetElements();
	IEnumerable<T> GetElements(ElementFilter filter);
}

/// <summary>
/// Byte-backed: None is 0 and Adam7 is 1.
/// </summary>
internal enum InterlaceMethod : byte
{
	None,
	Adam7
}

internal enum LineJoinStyle
{
	Miter,
	Round,
	Bevel
}

/// <summary>
/// IFilterStream already extends IObjectSource, so listing it again adds no members. The new parts
/// are IDisposable, ReadObject and WriteObject.
/// </summary>
internal interface IObjectStreamAccessor : IFilterStream, IObjectSource, IDisposable
{
	ObjectEntry ReadObject(ObjectReference reference);
	void WriteObject(ObjectReference reference, IPdfObject value);
}

internal enum CompressionMethod : byte
{
	DeflateWithSlidingWindow
}

internal interface IFilterContext
{
	bool IsFinished();
	bool TryDecode(byte value, ByteSource input, out IPdfObject result);
}

internal interface IItemTransformer
{
	IEnumerable<ContentItem> TransformItems(IReadOnlyList<ContentItem> items);
}

/// <summary>
/// The covariant T lets a source of a derived type stand in for a source of a base type.
/// </summary>
internal interface IValueSource<out T>
{
	T GetValue();
}

/// <summary>
/// CanBeNull marks that CreateShape may return null, so callers must check the result before use.
/// </summary>
internal interface IShapeFactory
{
	[CanBeNull]
	Operation CreateShape(ShapeType type, IReadOnlyList<IPdfObject> operands);
}

namespace GeometryGym.Ifc
{
	/// <summary>
	/// Types from here on sit in GeometryGym.Ifc. STEP is 0, so it is the default format.
	/// </summary>
	internal enum FormatIfcSerialization
	{
		STEP,
		XML
	}

	/// <summary>
	/// Every IBaseClassIfc is also an ISTEPEntity and exposes a read-only Database.
	/// </summary>
	internal interface IBaseClassIfc : GeometryGym.STEP.ISTEPEntity
	{
		DatabaseIfc Database { get; }
	}

	/// <summary>
	/// NOTDEFINED at 0 is the default value and USERDEFINED is 1, a layout shared by several enums
	/// below.
	/// </summary>
	[VersionAdded(ReleaseVersion.IFC4)]
	internal enum IfcActionRequestTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		EMAIL,
		FAX,
		PHONE,
		POST,
		VERBAL
	}

	/// <summary>
	/// Values run from NOTDEFINED at 0 to BRAKES at 26. They are implicit, so inserting a member
	/// anywhere but the end renumbers every member after it.
	/// </summary>
	[VersionAdded(ReleaseVersion.IFC2x2)]
	internal enum IfcActionSourceTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		DEAD_LOAD_G,
		COMPLETION_G1,
		LIVE_LOAD_Q,
		SNOW_S,
		WIND_W,
		PRESTRESSING_P,
		SETTLEMENT_U,
		TEMPERATURE_T,
		EARTHQUAKE_E,
		FIRE,
		IMPULSE,
		IMPACT,
		TRANSPORT,
		ERECTION,
		PROPPING,
		SYSTEM_IMPERFECTION,
		SHRINKAGE,
		CREEP,
		LACK_OF_FIT,
		BUOYANCY,
		ICE,
		CURRENT,
		WAVE,
		RAIN,
		BRAKES
	}

	[VersionAdded(ReleaseVersion.IFC2x2)]
	internal enum IfcActionTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		PERMANENT_G,
		VARIABLE_Q,
		EXTRAORDINARY_A
	}

	internal enum IfcActuatorTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		ELECTRICACTUATOR,
		HANDOPERATEDACTUATOR,
		HYDRAULICACTUATOR,
		PNEUMATICACTUATOR,
		THERMOSTATICACTUATOR
	}

	internal enum IfcAddressTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		OFFICE,
		SITE,
		HOME,
		DISTRIBUTIONPOINT
	}

	/// <summary>
	/// Obsolete with false makes each use a compiler warning rather than an error. AHEAD is 0, so
	/// it is the default.
	/// </summary>
	[Obsolete("DEPRECATED IFC4", false)]
	internal enum IfcAheadOrBehind
	{
		AHEAD,
		BEHIND
	}

	internal enum IfcAirTerminalBoxTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		CONSTANTFLOW,
		VARIABLEFLOWPRESSUREDEPENDANT,
		VARIABLEFLOWPRESSUREINDEPENDANT
	}

	internal enum IfcAirTerminalTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		GRILLE,
		REGISTER,
		DIFFUSER,
		LOUVRE,
		EYEBALL,
		IRIS,
		LINEARGRILLE,
		LINEARDIFFUSER
	}

	internal enum IfcAirToAirHeatRecoveryTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		FIXEDPLATECOUNTERFLOWEXCHANGER,
		FIXEDPLATECROSSFLOWEXCHANGER,
		FIXEDPLATEPARALLELFLOWEXCHANGER,
		ROTARYWHEEL,
		RUNAROUNDCOILLOOP,
		HEATPIPE,
		TWINTOWERENTHALPYRECOVERYLOOPS,
		THERMOSIPHONSEALEDTUBEHEATEXCHANGERS,
		THERMOSIPHONCOILTYPEHEATEXCHANGERS
	}

	internal enum IfcAlarmTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		BELL,
		BREAKGLASSBUTTON,
		LIGHT,
		MANUALPULLBOX,
		SIREN,
		WHISTLE,
		RAILWAYCROCODILE,
		RAILWAYDETONATOR
	}

	/// <summary>
	/// There is no NOTDEFINED member, so the default is CONSTANTCANT at 0. HELMERTCURVE is 2 here
	/// but 4 in the horizontal enum below, so equal names do not mean equal values.
	/// </summary>
	internal enum IfcAlignmentCantSegmentTypeEnum
	{
		CONSTANTCANT,
		LINEARTRANSITION,
		HELMERTCURVE,
		BLOSSCURVE,
		COSINECURVE,
		SINECURVE,
		VIENNESEBEND
	}

	/// <summary>
	/// Without NOTDEFINED the default is LINE at 0. CIRCULARARC is 1 here and in the vertical enum,
	/// but CLOTHOID is 2 here and 3 there.
	/// </summary>
	internal enum IfcAlignmentHorizontalSegmentTypeEnum
	{
		LINE,
		CIRCULARARC,
		CLOTHOID,
		CUBIC,
		HELMERTCURVE,
		BLOSSCURVE,
		COSINECURVE,
		SINECURVE,
		VIENNESEBEND
	}

	/// <summary>
	/// Only the two generic members exist, valued 0 and 1.
	/// </summary>
	internal enum IfcAlignmentTypeEnum
	{
		NOTDEFINED,
		USERDEFINED
	}

	/// <summary>
	/// The default is CONSTANTGRADIENT at 0, since there is no NOTDEFINED member.
	/// </summary>
	internal enum IfcAlignmentVerticalSegmentTypeEnum
	{
		CONSTANTGRADIENT,
		CIRCULARARC,
		PARABOLICARC,
		CLOTHOID
	}

	internal enum IfcAnalysisModelTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		IN_PLANE_LOADING_2D,
		OUT_PLANE_LOADING_2D,
		LOADING_3D
	}

	internal enum IfcAnalysisTheoryTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		FIRST_ORDER_THEORY,
		SECOND_ORDER_THEORY,
		THIRD_ORDER_THEORY,
		FULL_NONLINEAR_THEORY
	}

	internal enum IfcAnnotationTypeEnum
	{
		NOTDEFINED,
		USERDEFINED,
		ASSUMEDPOINT,
		ASBUILTAREA,
		ASBUILTLINE,
		NON_PHYSICAL_SIGNAL,
		ASSUMEDLINE,
		WIDTHEVENT,
		ASSUMEDAREA,
		SUPERELEVATIONEVENT,
		ASBUILTPOINT
	}

	/// <summary>
	/// NONE is 0, so an unset operator reads as NONE.
	/// </summary>
	internal enum IfcArithmeticOperatorEnum
	{
		NONE,
		ADD,
		DIVIDE,
		MULTIPLY,
		SUBTRACT
	}

	/// <summary>
	/// Has NOTDEFINED at 0 but no USERDEFINED, so SITE is 1 here, while in IfcAddressTypeEnum SITE
	/// is 3.
	/// </summary>
	internal enum IfcAssemblyPlaceEnum
	{
		NOTDEFINED,
		SITE,
		FACTORY
	}
}
