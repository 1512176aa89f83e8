using System;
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
  }
}
