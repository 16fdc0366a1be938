/*
 * Makes an SVG for each layout object and packs all of them into one PNG texture atlas with
 * SkiaSharp. GenerateSVG sizes the SVG to the object's bounds in points and draws a rectangle, an
 * ellipse or a diagonal line, plus the label if there is one. RenderTextureAtlas_AtOnce draws only
 * objects whose svg is already set, placing each in rows at 4 pixels per point, and writes the
 * pixel and UV coordinates of its cell back onto the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Svg.Skia;

namespace FMLayoutLens_Core
{
	/// <summary>
	/// Draws each layout object as an SVG the size of its bounds, and all of them at 4x into one texture atlas.
	/// </summary>
	public static class FMC_SVGGenerator
	{
		const float kATLAS_SCALE = 4;
		const int kATLAS_ROW_WIDTH = 4096;

		public static string GenerateSVG(FMC_LayoutObject layoutObject)
		{
			// Negative sizes are clamped to 0 so the width, height and viewBox never go negative.
			var width = Math.Max(0, layoutObject.boundsWidth);
			var height = Math.Max(0, layoutObject.boundsHeight);
			string frame;

			switch (layoutObject.typeEnum) {
			case FMC_LayoutObjectType.Oval:
				// The radii are inset by half a unit so the stroke stays inside the viewBox: a
				// width of 100 gives cx 50 and rx 49.5.
				frame = FormattableString.Invariant($"<ellipse cx=\"{width / 2}\" cy=\"{height / 2}\" rx=\"{Math.Max(0, width / 2 - 0.5)}\" ry=\"{Math.Max(0, height / 2 - 0.5)}\" fill=\"#ffffff\" fill-opacity=\"0.6\" stroke=\"#808080\"/>");
				break;
			case FMC_LayoutObjectType.Line:
				frame = FormattableString.Invariant($"<line x1=\"0\" y1=\"0\" x2=\"{width}\" y2=\"{height}\" stroke=\"#808080\"/>");
				break;
			default:
				// A rectangle from 0.5 to width - 0.5 keeps the one-unit stroke inside: a width of
				// 100 draws the rectangle from 0.5 to 99.5.
				frame = FormattableString.Invariant($"<rect x=\"0.5\" y=\"0.5\" width=\"{Math.Max(0, width - 1)}\" height=\"{Math.Max(0, height - 1)}\" fill=\"#ffffff\" fill-opacity=\"0.6\" stroke=\"#808080\"/>");
				break;
			}

			var label = String.IsNullOrEmpty(layoutObject.label) ? "" :
				FormattableString.Invariant($"<text x=\"3\" y=\"{Math.Min(height, 13)}\" font-family=\"sans-serif\" font-size=\"11\" fill=\"#202020\">") + layoutObject.label.sanitizedForXMLString() + "</text>";

			// FormattableString.Invariant writes decimals with "." whatever the current culture,
			// as SVG requires.
			return FormattableString.Invariant($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\" viewBox=\"0 0 {width} {height}\">") + frame + label + "</svg>";
		}

		/// <summary>
		/// Packs every object that has an svg and an area into rows of one PNG, and sets each one's atlas and UV
		/// coordinates.
		/// </summary>
		public static byte[] RenderTextureAtlas_AtOnce(List<FMC_LayoutObject> layoutObjects)
		{
			var drawable = layoutObjects.FindAll(obj => obj.svg != null && obj.boundsWidth > 0 && obj.boundsHeight > 0);
			// A row is at least 4096 px wide, and wider when one object is wider than that, so the
			// widest object always fits in a row.
			var rowWidth = Math.Max(kATLAS_ROW_WIDTH, drawable.Select(obj => PixelSize(obj.boundsWidth)).DefaultIfEmpty(0).Max());
			var places = new List<(FMC_LayoutObject layoutObject, SKRectI rect)>();
			// The atlas size starts at 1 × 1, so an empty list still creates a valid surface.
			int x = 0, y = 0, rowHeight = 0, atlasWidth = 1, atlasHeight = 1;

			drawable.ForEach(obj => {
				var width = PixelSize(obj.boundsWidth);
				var height = PixelSize(obj.boundsHeight);
				// A new row starts only when x > 0, so the first object in a row is always placed.
				// With a 4096 px row, cells 3000 and 2000 px wide put the second one on a new row
				// at y equal to the first row's height.
				if (x > 0 && x + width > rowWidth) {
					x = 0;
					y += rowHeight;
					rowHeight = 0;
				}
				places.Add((obj, new SKRectI(x, y, x + width, y + height)));
				x += width;
				rowHeight = Math.Max(rowHeight, height);
				atlasWidth = Math.Max(atlasWidth, x);
				atlasHeight = Math.Max(atlasHeight, y + rowHeight);
			});

			using (var surface = SKSurface.Create(new SKImageInfo(atlasWidth, atlasHeight))) {
				var canvas = surface.Canvas;
				canvas.Clear(SKColors.Transparent);

				places.ForEach(place => {
					var rect = place.rect;
					using (var svg = new SKSvg()) {
						var picture = svg.FromSvg(place.layoutObject.svg);
						canvas.Save();
						// Clipping to the cell keeps a picture that draws outside its bounds from
						// spilling into the cells next to it.
						canvas.ClipRect(SKRect.Create(rect.Left, rect.Top, rect.Width, rect.Height));
						canvas.Translate(rect.Left, rect.Top);
						// Scaling by 4 maps SVG points onto cell pixels: a width of 25.3 points
						// gives PixelSize ⌈101.2⌉ = 102 px.
						canvas.Scale(kATLAS_SCALE);
						// Where FromSvg gives no picture, the cell stays transparent, but its
						// coordinates are still recorded below.
						if (picture != null) {
							canvas.DrawPicture(picture);
						}
						canvas.Restore();
					}

					place.layoutObject.textureCoordinates = new FMC_LayoutObject_AtlasCoordinates {
						upperLeftX = rect.Left, upperLeftY = rect.Top, lowerRightX = rect.Right, lowerRightY = rect.Bottom
					};
					place.layoutObject.uvCoordinates = new FMC_LayoutObject_UVCoordinates {
						u1 = (double)rect.Left / atlasWidth, v1 = (double)rect.Top / atlasHeight,
						u2 = (double)rect.Right / atlasWidth, v2 = (double)rect.Bottom / atlasHeight
					};
				});

				using (var image = surface.Snapshot())
				using (var png = image.Encode(SKEncodedImageFormat.Png, 100)) {
					return png.ToArray();
				}
			}
		}

		static int PixelSize(double points)
		{
			return (int)Math.Ceiling(points * kATLAS_SCALE);
		}
	}
}
