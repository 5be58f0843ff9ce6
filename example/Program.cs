using System;
using System.Drawing;
using System.Windows.Forms;
using DravoTec.NetIEClient;
using DravoTec.NetIEClient.Annotation;

namespace Example
{
	/// <summary>
	/// Does the host's part: a form holding the chart, with the annotation extension attached and
	/// its toolbar shown.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Form form = new Form();
			form.Text = "Chart annotations";
			form.ClientSize = new Size(1200, 700);
			Chart chart = new Chart();
			chart.Dock = DockStyle.Fill;
			form.Controls.Add(chart);
			form.Show();
			// The toolbar is shown before it is attached, so that the chart's Toolbars menu
			// starts with its item checked.
			Annotations annotations = new Annotations();
			annotations.EnableUI = true;
			annotations.ToolBar.Visible = true;
			annotations.Chart = chart;
			Application.Run(form);
		}
	}
}
