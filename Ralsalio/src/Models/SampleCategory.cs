/*
 * Describes a category of Sample items with display data: name, color, background image, icon and
 * a numeric badge.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Ralsalio.Models
{
	public class SampleCategory
	{
		public int Id { get; set; }

		public string Name { get; set; }

        public Color BackgroundColor { get; set; }
		
		public string BackgroundImage { get; set; }

		public List<Sample> SamplesList { get; set; }

		public string Icon { get; set; }

        public int Badge { get; set; }
	}
}
