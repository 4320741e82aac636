/*
 * Stand-in for Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent (WIC): DirectX can't
 * run here. Bitmaps own real unmanaged pixel memory (4 bytes a pixel), and Lock hands out a
 * pointer into it, so copies into and out of a bitmap work.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent
{
	public enum BitmapCreateCacheOption { None, OnDemand, OnLoad }
	[Flags] public enum BitmapLockOptions { Read = 1, Write = 2 }

	public static class PixelFormats
	{
		public static readonly Guid Pbgra32Bpp = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc910");
	}

	public struct BitmapSize { public uint Width, Height; public BitmapSize(uint width, uint height) { Width = width; Height = height; } }
	public struct BitmapRectangle
	{
		public int X, Y, Width, Height;
		public BitmapRectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
	}

	public sealed class ImagingFactory : DirectObject
	{
		ImagingFactory() { }
		public static ImagingFactory Create() { return new ImagingFactory(); }
		public ImagingBitmap CreateImagingBitmap(uint width, uint height, Guid pixelFormat, BitmapCreateCacheOption option)
		{
			// Pixel format and cache option are ignored; every bitmap is 4 bytes a pixel.
			return new ImagingBitmap(width, height);
		}
	}

	public sealed class ImagingBitmap : DirectObject
	{
		readonly IntPtr pixels;
		internal ImagingBitmap(uint width, uint height)
		{
			Size = new BitmapSize(width, height);
			Stride = width * 4;
			pixels = Marshal.AllocHGlobal((int)Math.Max(1, Stride * height));
			for (int i = 0; i < Stride * height; i++) Marshal.WriteByte(pixels, i, 0);
		}
		public BitmapSize Size { get; private set; }
		internal uint Stride { get; private set; }
		public BitmapLock Lock(BitmapRectangle rect, BitmapLockOptions options)
		{
			// The rectangle is not checked against the bitmap, options are ignored and locks do
			// not exclude each other, unlike WIC, which enforces all three.
			var data = new IntPtr(pixels.ToInt64() + rect.Y * Stride + rect.X * 4);
			return new BitmapLock(data, Stride, new BitmapSize((uint)rect.Width, (uint)rect.Height));
		}
		public override void Dispose()
		{
			if (!Disposed) Marshal.FreeHGlobal(pixels);
			base.Dispose();
		}
	}

	public sealed class BitmapLock : DirectObject
	{
		internal BitmapLock(IntPtr data, uint stride, BitmapSize size) { DataPointer = data; Stride = stride; Size = size; }
		public IntPtr DataPointer { get; private set; }
		public uint Stride { get; private set; }
		public BitmapSize Size { get; private set; }
		public uint DataSize { get { return Stride * Size.Height; } }
	}
}
