/*
 * Runs a RemoViwe1 form on a single-threaded apartment thread until the form closes.
 */
using System;
using System.Windows.Forms;

namespace RemoView1
{
  static class Program
  {
      [STAThread]
      static void Main()
      {
          Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);
          Application.Run(new RemoViwe1());
      }
  }
}
