/*
 * Mirrors a JSON book-list response: a status code, a message and the list of book items that
 * Book's constructor converts one at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BookReader.POJO
{
	public class BookPOJO
	{
		[Serializable]
		public class BookItem
		{
			public string name;
			public string author;
			public string description;
			public string publisher;
			public string cover_url;
			/// <summary>
			/// Book maps 1 to PictureBook and every other value to Unset.
			/// </summary>
			public int book_type;
			public string purchase_link;
		}
		
		public int code;

		public string msg;

		public List<BookItem> data;
	}
}
