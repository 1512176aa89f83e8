using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RemoView1
{
  // One class: the camera stand-in serves one open port at a time.
  public class RemoViwe1Tests
  {
      [Fact]
      public void StartOpensPortAndShowsWindow()
      {
          using (RemoViwe1 form = new RemoViwe1())
          {
              form.Show();
              Assert.Equal("RemoView1", form.Text);
              Assert.Equal("Left Eye", Assert.IsType<Button>(form.Controls["leftEyeButton"]).Text);
              Assert.Equal("cam Reset", Assert.IsType<Button>(form.Controls["camResetButton"]).Text);
              Assert.Equal("AWB off", Assert.IsType<Button>(form.Controls["AWBOffButton"]).Text);
              Assert.IsType<PictureBox>(form.Controls["pictureBox1"]);
          }
      }

      // Each 4-byte group is Cb, Y0, Cr, Y1. The first group gives (202, -103 -> 0, 0) and
      // (457 -> 255, 151, 254); the last gives (-106 -> 0, 152, 354 -> 255) and
      // (9, 268 -> 255, 470 -> 255).
      [Fact]
      public void LeftEyeShowsFrame()
      {
          // At two bytes per pixel this is 160 * 56 * 2 = 17920 bytes, or 4480 four-byte groups of
          // two pixels each.
          Byte[] frame = new Byte[160 * 56 * 2];
          Byte[] first = { 128, 16, 255, 235 };
          Byte[] last = { 255, 100, 0, 200 };

          first.CopyTo(frame, 0);
          // Offset 17916 holds the last group, which covers pixels (158, 55) and (159, 55).
          last.CopyTo(frame, frame.Length - 4);
          Bitmap image;
          Assert.Equal("255 97 1 128\n", Click("leftEyeButton", frame, out image));
          Assert.Equal(Color.FromArgb(202, 0, 0), image.GetPixel(0, 0));
          Assert.Equal(Color.FromArgb(255, 151, 254), image.GetPixel(1, 0));
          Assert.Equal(Color.FromArgb(0, 152, 255), image.GetPixel(158, 55));
          Assert.Equal(Color.FromArgb(9, 255, 255), image.GetPixel(159, 55));
      }

      [Fact]
      public void LeftEyeShortFrameLeavesRestFromZeroBytes()
      {
          Byte[] frame = { 128, 16, 255, 235 };

          Bitmap image;
          Assert.Equal("255 97 1 128\n", Click("leftEyeButton", frame, out image));
          Assert.Equal(Color.FromArgb(202, 0, 0), image.GetPixel(0, 0));
          Assert.Equal(Color.FromArgb(255, 151, 254), image.GetPixel(1, 0));
          // Bytes past the four given read as zeros, and an all-zero group decodes to (0, 135, 0)
          // for both of its pixels.
          Assert.Equal(Color.FromArgb(0, 135, 0), image.GetPixel(2, 0));
          Assert.Equal(Color.FromArgb(0, 135, 0), image.GetPixel(159, 55));
      }

      [Fact]
      public void CamResetSendsCommand()
      {
          Bitmap image;
          Assert.Equal("255 97 1 132\n", Click("camResetButton", new Byte[0], out image));
      }

      [Fact]
      public void AWBOffSendsCommand()
      {
          Bitmap image;
          Assert.Equal("255 97 1 133\n", Click("AWBOffButton", new Byte[0], out image));
      }

      // Clicks a button of a shown form, the camera answering Left Eye with frame; returns the
      // camera's log and the picture box's image.
      private String Click(String button, Byte[] frame, out Bitmap image)
      {
          String frameFile = Path.GetTempFileName();
          String logFile = Path.GetTempFileName();

          File.WriteAllBytes(frameFile, frame);
          Environment.SetEnvironmentVariable("CAMERA_FRAME", frameFile);
          Environment.SetEnvironmentVariable("CAMERA_LOG", logFile);
          using (RemoViwe1 form = new RemoViwe1())
          {
              form.Show();
              ((Button)form.Controls[button]).PerformClick();
              // The image is read while the form is still open, before it is disposed.
              image = (Bitmap)((PictureBox)form.Controls["pictureBox1"]).Image;
          }
          // Polls up to 50 times at 100 ms, about five seconds; if no newline arrives, the partial
          // or empty text is returned and the assertion fails.
          for (int i = 0; i < 50 && !File.ReadAllText(logFile).EndsWith("\n"); i++)
          {
              Thread.Sleep(100);
          }
          return File.ReadAllText(logFile);
      }
  }
}
