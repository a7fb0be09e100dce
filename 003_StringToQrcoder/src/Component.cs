/*
 * Turns the input string, or the configured content when the input is empty, into a QR code JPEG.
 * It returns the image as a base64 data URI and writes the same bytes to the configured file path.
 */
using ElviTor.Component.IComponents;
using QRCoder;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace StringToQrcoder
{
	public class Component : BaseComponent<string, string, ComponentConfig>
	{
		public override bool IsFlowChange => true;
		protected override void ComponentRun(string source, out string result)
		{
			string content = ComponentConfig.content.ToGetString(this);
			string filePath = ComponentConfig.filePath.ToGetString(this);
			// Whitespace-only text from either source is encoded as an empty string.
			source = string.IsNullOrEmpty(source) ? content : source;
			if (string.IsNullOrWhiteSpace(source))
				source = "";
			try
			{
				using QRCodeGenerator qrGenerator = new QRCodeGenerator();
				using QRCodeData qrCodeData = qrGenerator.CreateQrCode(source, QRCodeGenerator.ECCLevel.Q);
				using QRCode qrCode = new QRCode(qrCodeData);
				using Bitmap qrCodeImage = qrCode.GetGraphic(5);
				using MemoryStream ms = new MemoryStream();
				qrCodeImage.Save(ms, ImageFormat.Jpeg);
				byte[] bytes = ms.ToArray();
				result = "data:image/jpeg;base64," + Convert.ToBase64String(bytes);
				// If this write fails, the catch below replaces the data URI that was already
				// built with an empty string.
				File.WriteAllBytes(filePath, bytes);
				Info(Resources["success"]);
			}
			catch (Exception ex)
			{
				// Any failure yields an empty string rather than an exception; the cause is logged.
				result = "";
				Info(Resources["error"] + " " + ex.Message);
			}
		}
	}
}
