/*
 * Mirrors a JSON list of recognition targets, each with a name, image, meta text, numeric id and
 * set_id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BookReader.POJO
{
	
	public class TargetPOJO
	{
		[Serializable]
		public class TargetInfo
		{
			public string name;
			public string image;
			public string meta;
			public int id;
			public int set_id;
		}

		public List<TargetInfo> images;	
	}
}
