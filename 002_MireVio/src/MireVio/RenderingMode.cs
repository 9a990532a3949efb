/*
 * Internal serializable enum naming four rendering modes, with fixed integer values 0 through 3.
 */
using System;

namespace MireVio
{
	[Serializable]
	internal enum RenderingMode
	{
		Opaque		= 0,
		Cutout		= 1,
		Fade		= 2,
		Transparent	= 3,
	}
}
