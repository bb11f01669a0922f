/*
 * Holds a category name and its driver count as public fields.
 */
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace CalriTra
{
	public class CategoryItem
	{
		public string category_name;
		public int no_of_drivers;
	}
}
