/*
 * Stand-in for Microsoft.WindowsAPICodePack.DirectX.Direct3D10, .Direct3D and .Graphics (Direct3D 10
 * and DXGI): DirectX can't run here. Devices and textures hold no GPU memory; textures keep the
 * description they were created with.
 */
using System;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace Microsoft.WindowsAPICodePack.DirectX.Direct3D
{
	public enum FeatureLevel { Default = 0, Level_9_1 = 0x9100, Level_9_2 = 0x9200, Level_9_3 = 0x9300, Level_10_0 = 0xa000, Level_10_1 = 0xa100 }
}

namespace Microsoft.WindowsAPICodePack.DirectX.Graphics
{
	public enum Format { Unknown = 0, B8G8R8A8UNorm = 87 }
	public struct SampleDescription
	{
		public uint Count, Quality;
		public SampleDescription(uint count, uint quality) { Count = count; Quality = quality; }
	}
	public sealed class Factory : DirectObject { }
	public sealed class Adapter : DirectObject
	{
		public T GetParent<T>() where T : DirectObject, new() { return new T(); }
	}
	public sealed class Device : DirectObject
	{
		public Adapter Adapter { get; } = new Adapter();
	}
	public sealed class Surface : DirectObject
	{
		internal Surface(uint width, uint height) { Width = width; Height = height; }
		internal uint Width { get; private set; }
		internal uint Height { get; private set; }
	}
}

namespace Microsoft.WindowsAPICodePack.DirectX.Direct3D10
{
	using Microsoft.WindowsAPICodePack.DirectX.Graphics;

	public enum DriverType { Hardware, Reference, Null, Software, Warp }
	[Flags] public enum CreateDeviceOptions { None = 0, SingleThreaded = 1, Debug = 2, BgraSupport = 0x20 }
	[Flags] public enum BindingOptions { None = 0, ShaderResource = 8, RenderTarget = 0x20 }
	[Flags] public enum MiscellaneousResourceOptions { None = 0, GdiCompatible = 0x20 }

	public struct Texture2DDescription
	{
		public uint Width, Height, MipLevels, ArraySize;
		public Format Format;
		public SampleDescription SampleDescription;
		public BindingOptions BindingOptions;
		public MiscellaneousResourceOptions MiscellaneousResourceOptions;
	}

	public sealed class Texture2D : DirectObject
	{
		internal Texture2D(Texture2DDescription description) { Description = description; }
		public Texture2DDescription Description { get; private set; }
		public Surface GraphicsSurface { get { return new Surface(Description.Width, Description.Height); } }
	}

	public class D3DDevice : DirectObject
	{
		internal D3DDevice() { }
		public Device GraphicsDevice { get; } = new Device();
		public void Flush() { }
		public Texture2D CreateTexture2D(Texture2DDescription description) { return new Texture2D(description); }
	}

	public sealed class D3DDevice1 : D3DDevice
	{
		D3DDevice1() { }
		/// <summary>
		/// Every argument is ignored and creation always succeeds, whereas Direct3D fails when no
		/// device matches the adapter, driver type or feature level.
		/// </summary>
		public static D3DDevice1 CreateDevice1(Adapter adapter, DriverType driverType, string softwareRasterizerLibrary, CreateDeviceOptions options, Direct3D.FeatureLevel hardwareLevel)
		{
			return new D3DDevice1();
		}
	}
}
