/*
 * Caches a shader property ID, looked up on the first read of ID. Because this is a struct, the
 * cache persists only when ID is read on a mutable field, not on a copy.
 */
using UnityEngine;

namespace GardeVik.Rendering
{
	public struct ShaderProperty
	{
		private string propName;
		private bool   propSet;
		private int    propID;

		public ShaderProperty(string propName)
		{
			this.propName = propName;
			this.propID   = 0;
			this.propSet  = false;
		}

		public int ID
		{
			get
			{
				if (propSet == false)
				{
					propID  = Shader.PropertyToID(propName);
					propSet = true;
				}

				return propID;
			}
		}
	}
}
