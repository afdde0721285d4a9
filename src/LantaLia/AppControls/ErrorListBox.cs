using System;
using System.Windows.Forms;
using System.Drawing;
using LantaLia.Configuration.Properties;

namespace LantaLia.AppControls
{
	/// <summary>
	/// List box showing error messages, each with an error icon.
	/// </summary>
	internal class ErrorListBox : ListBox
	{
		#region Private fields

		/// <summary>
		/// Horizontal space reserved at the left of each item for the 16-pixel icon plus margin;
		/// measuring and drawing must use the same value.
		/// </summary>
		private const int _iconWidth = 20;

		#endregion

		public ErrorListBox() : base() { }

		// Using delegate to synchronize calls to method AddItem
		private delegate void AddItemCallback(ListViewItem item);

		// Using a delegate to synchronize calls to method AddItem 
		public void AddItem(ListViewItem item)
		{
			// InvokeRequired required compares the thread ID of the  
			// calling thread to the thread ID of the creating thread.  
			// If these threads are different, it returns true. 
			if (this.InvokeRequired)
			{
				// Re-enters this method on the UI thread, where InvokeRequired is false and the
				// item is added directly; Invoke blocks the caller until then.
				AddItemCallback d = new AddItemCallback(AddItem);
				Invoke(d, new object[] { item });
			}
			else
			{
				Items.Add(item);
			}
		}

		/// <summary>
		/// Items are wrapped to the width left after the icon, so a long message grows taller
		/// rather than being clipped.
		/// </summary>
		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			// Leave room for the icon image
			int textWidth = Width - _iconWidth;
			// Skipped while hosted in the designer, where items may not be ListViewItem and the
			// cast below would fail.
			if (Site != null)
				return;

			// Make sure an item exists
			if (e.Index > -1)
			{
				// Get the string to measure
				string data = ((ListViewItem)Items[e.Index]).Text;

				// Get the size of the string with the given constaints
				SizeF stringSize = e.Graphics.MeasureString(data, Font, textWidth);

				// Set the height of the item to the height of the string
				e.ItemHeight = (int)stringSize.Height + 10;

				// Set the width of the layout box to the length of the string
				e.ItemWidth = (int)stringSize.Width;
			}
		}

		/// <summary>
		/// Every item is cast to ListViewItem, so only ListViewItem objects may be added to this
		/// list.
		/// </summary>
		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (Site != null)
				return;

			// Make sure an item exists
			if (e.Index > -1)
			{
				// Get the string
				string data = ((ListViewItem)Items[e.Index]).Text;

				// Get the bounds for the current drawable surface
				Rectangle rectArea = e.Bounds;

				// Offset the drawable surface to make room for the bitmap
				rectArea.X += _iconWidth;

				// Set the width for the drawable surface
				rectArea.Width = Width - _iconWidth;

				// Draw the icon at native size at the start of the item
				e.Graphics.DrawImage(Resources.Error_Round_Red_16_n_p,
					new Point(2, rectArea.Y));

				// Draw the string 
				// Determine whether the item is selected or not
				if ((e.State & DrawItemState.Selected) == 0)
				{
					// The text rectangle is cleared before drawing so an earlier selection
					// highlight does not remain behind the text.
					e.Graphics.FillRectangle(SystemBrushes.Window,
						rectArea);
					e.Graphics.DrawString(data,
						Font,
						SystemBrushes.WindowText,
						(RectangleF)rectArea);
				}
				else
				{
					e.Graphics.FillRectangle(SystemBrushes.Highlight,
						rectArea);
					e.Graphics.DrawString(data,
						Font,
						SystemBrushes.HighlightText,
						(RectangleF)rectArea);
				}
			}
		}
	}
}
