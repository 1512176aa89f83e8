/*
 * Drives a device over a serial port and shows a camera frame it sends back, in a small Windows
 * Forms window. The constructor opens the port, and it stays open for the form's lifetime. Each
 * button clears pending serial data and writes a four-byte command. The left-eye button also waits
 * for the reply and turns it into a 160x56 image. Packed YUV samples are decoded two pixels at a
 * time, clamped to 0–255 and copied into a 24-bit bitmap in the picture box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;

namespace RemoView1
{
  public class RemoViwe1 : Form
  {
      private Button leftEyeButton;
      private PictureBox pictureBox1;
      private Button camResetButton;
      private Button AWBOffButton;
      private SerialPort serialPort1;
      /// <summary>
      /// Owns the serial port through the SerialPort(IContainer) constructor, so Dispose closes the
      /// port along with the form.
      /// </summary>
      private IContainer components = null;

      protected override void Dispose(bool disposing)
      {
          if (disposing && (components != null))
          {
              components.Dispose();
          }
          base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
          this.components = new Container();
          this.leftEyeButton = new Button();
          this.pictureBox1 = new PictureBox();
          this.camResetButton = new Button();
          this.AWBOffButton = new Button();
          this.serialPort1 = new SerialPort(this.components);
          ((ISupportInitialize)(this.pictureBox1)).BeginInit();
          this.SuspendLayout();
          //
          // leftEyeButton
          //
          this.leftEyeButton.Location = new Point(97, 92);
          this.leftEyeButton.Name = "leftEyeButton";
          this.leftEyeButton.Size = new Size(75, 23);
          this.leftEyeButton.TabIndex = 0;
          this.leftEyeButton.Text = "Left Eye";
          this.leftEyeButton.UseVisualStyleBackColor = true;
          this.leftEyeButton.Click += new EventHandler(this.leftEyeButton_Click);
          //
          // pictureBox1
          //
          this.pictureBox1.Location = new Point(85, 26);
          this.pictureBox1.Name = "pictureBox1";
          this.pictureBox1.Size = new Size(100, 50);
          this.pictureBox1.TabIndex = 1;
          this.pictureBox1.TabStop = false;
          //
          // camResetButton
          //
          this.camResetButton.Location = new Point(97, 131);
          this.camResetButton.Name = "camResetButton";
          this.camResetButton.Size = new Size(75, 23);
          this.camResetButton.TabIndex = 2;
          this.camResetButton.Text = "cam Reset";
          this.camResetButton.UseVisualStyleBackColor = true;
          this.camResetButton.Click += new EventHandler(this.camResetButton_Click);
          //
          // AWBOffButton
          //
          this.AWBOffButton.Location = new Point(97, 160);
          this.AWBOffButton.Name = "AWBOffButton";
          this.AWBOffButton.Size = new Size(75, 23);
          this.AWBOffButton.TabIndex = 3;
          this.AWBOffButton.Text = "AWB off";
          this.AWBOffButton.UseVisualStyleBackColor = true;
          this.AWBOffButton.Click += new EventHandler(this.AWBOffButton_Click);
          //
          // RemoViwe1
          //
          this.AutoScaleDimensions = new SizeF(6F, 12F);
          this.AutoScaleMode = AutoScaleMode.Font;
          this.ClientSize = new Size(292, 266);
          this.Controls.Add(this.AWBOffButton);
          this.Controls.Add(this.camResetButton);
          this.Controls.Add(this.pictureBox1);
          this.Controls.Add(this.leftEyeButton);
          this.Name = "RemoViwe1";
          this.Text = "RemoView1";
          ((ISupportInitialize)(this.pictureBox1)).EndInit();
          this.ResumeLayout(false);
      }

      public RemoViwe1()
      {
          InitializeComponent();
          // PCに接続したデバイスのCOMポート番号を入力してください
          serialPort1.PortName = "COM47";
          serialPort1.BaudRate = 460800;
          serialPort1.ReadBufferSize = 100000;
          serialPort1.WriteBufferSize = 1000;
          // Open throws if the port is missing or busy, so the form then fails to construct.
          serialPort1.Open();
          // Matches the 160x56 bitmap that dispPicture builds, replacing the designer size of
          // 100x50.
          pictureBox1.Size = new Size(160, 56);
      }

      // リモアイ左
      private void leftEyeButton_Click(object sender, EventArgs e)
      {
          Byte[] remoCom = new Byte[4];

          remoCom[0] = 255;
          remoCom[1] = 0x61;
          remoCom[2] = 0x01;
          remoCom[3] = 0x80;
          // Clearing both buffers first means the bytes dispPicture reads are only those sent
          // after this command.
          serialPort1.DiscardInBuffer();
          serialPort1.DiscardOutBuffer();
          serialPort1.Write(remoCom, 0, 4);
          // Blocks the UI thread for about a second while the frame arrives.
          dispPicture(pictureBox1);
      }

      /// <summary>
      /// Clamps a channel value, for example 300.4 to 255 and -12 to 0; the caller's byte cast then
      /// drops any fraction.
      /// </summary>
      private double chkm(double a)
      {
          double val = a;
          if (a > 255) val = 255;
          if (a < 0) val = 0;
          return (val);
      }

      private void dispPicture(PictureBox myPictureBox)
      {
          // Two bytes per pixel: 160*56*2 = 17920 bytes.
          int serSize = (160 * 56 * 2);
          int width = 160;
          int height = 56;
          Bitmap bmp = new Bitmap( width, height );
          Image oldImage = myPictureBox.Image;
          myPictureBox.Image = bmp;
          // The old image is disposed only after it is detached, so the picture box never paints a
          // disposed bitmap.
          if (oldImage != null) oldImage.Dispose();
          Byte[] rgb_image = new Byte[width * height * 3 + 1000];
          Byte[] ser_image = new Byte[serSize + 10000];
          double R, G, B, Y, U, V;
          int LIMG, k, len;
          // カメラ画像送信を待つ
          System.Threading.Thread.Sleep(1000);
          // Reads the 4 leading bytes and at most one frame; if fewer bytes have arrived, the
          // rest of ser_image stays zero.
          if (serialPort1.BytesToRead > serSize + 4)
          {
              serialPort1.Read(ser_image, 0, serSize + 4);
          }
          else
          {
              serialPort1.Read(ser_image, 0, serialPort1.BytesToRead);
          }

          LIMG = 0;
          // Each group U,Y0,V,Y1 gives two pixels that share U and V: 4480 groups make 8960 =
          // 160*56 pixels.
          for (k = 0; k < serSize; k += 4)
          {
              // Samples start at offset 4, so the first four bytes received are not used as
              // pixels; the last group reads up to index serSize+3, the last byte read.
              U = ser_image[k + 4];
              Y = ser_image[k + 1 + 4];
              V = ser_image[k + 2 + 4];

              // BT.601 limited-range conversion, so Y=16 with U=V=128 gives black, and Y=235 gives
              // 254.9, stored as 254.
              R = chkm(1.164 * (Y - 16) + 1.596 * (V - 128));
              G = chkm(1.164 * (Y - 16) - 0.391 * (U - 128) - 0.813 * (V - 128));
              B = chkm(1.164 * (Y - 16) + 2.018 * (U - 128));

              // Format24bppRgb keeps blue first in memory.
              rgb_image[LIMG + 2] = (byte)R;
              rgb_image[LIMG + 1] = (byte)G;
              rgb_image[LIMG + 0] = (byte)B;
              LIMG += 3;

              U = ser_image[k + 4];
              V = ser_image[k + 2 + 4];
              Y = ser_image[k + 3 + 4];

              R = chkm(1.164 * (Y - 16) + 1.596 * (V - 128));
              G = chkm(1.164 * (Y - 16) - 0.391 * (U - 128) - 0.813 * (V - 128));
              B = chkm(1.164 * (Y - 16) + 2.018 * (U - 128));

              rgb_image[LIMG + 2] = (byte)R;
              rgb_image[LIMG + 1] = (byte)G;
              rgb_image[LIMG + 0] = (byte)B;
              LIMG += 3;
          }// for k

          Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
          BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
          IntPtr ptr = bmpData.Scan0;
          len = width * height * 3;
          // One flat copy works because the stride is 160*3 = 480, a multiple of 4, so the rows
          // have no padding.
          Marshal.Copy(rgb_image, 0, ptr, len);
          bmp.UnlockBits(bmpData);
          myPictureBox.Refresh();
      }

      private void camResetButton_Click(object sender, EventArgs e)
      {
          Byte[] remoCom = new Byte[4];
          
          // Matches the other commands except for the last byte; no reply is read.
          remoCom[0] = 255;
          remoCom[1] = 97;
          remoCom[2] = 1;
          remoCom[3] = 132;
          serialPort1.DiscardInBuffer();
          serialPort1.DiscardOutBuffer();
          serialPort1.Write(remoCom, 0, 4);
      }

      private void AWBOffButton_Click(object sender, EventArgs e)
      {
          Byte[] remoCom = new Byte[4];

          remoCom[0] = 255;
          remoCom[1] = 97;
          remoCom[2] = 1;
          remoCom[3] = 133;
          serialPort1.DiscardInBuffer();
          serialPort1.DiscardOutBuffer();
          serialPort1.Write(remoCom, 0, 4);
      }

  }
}
