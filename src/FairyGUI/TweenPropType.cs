namespace FairyGUI
{
	/// <summary>
	/// The TweenPropType describes which properties to change when doing a normal tween.
	/// </summary>
	public enum TweenPropType
	{
		/// <summary>
		/// No property to change.
		/// </summary>
		None,

		/// <summary>
		/// Change x property.
		/// </summary>
		X,

		/// <summary>
		/// Change y property.
		/// </summary>
		Y,

		/// <summary>
		/// Change z property.
		/// </summary>
		Z,

		/// <summary>
		/// Change x and y property.
		/// </summary>
		XY,

		/// <summary>
		/// Change x, y and z property.
		/// </summary>
		Position,

		/// <summary>
		/// Change width property.
		/// </summary>
		Width,

		/// <summary>
		/// Change height property.
		/// </summary>
		Height,

		/// <summary>
		/// Change width and height property.
		/// </summary>
		Size,

		/// <summary>
		/// Change scaleX property.
		/// </summary>
		ScaleX,

		/// <summary>
		/// Change scaleY property
		/// </summary>
		ScaleY,

		/// <summary>
		/// Change scaleX and scaleY property.
		/// </summary>
		Scale,

		/// <summary>
		/// Change rotation property.
		/// </summary>
		Rotation,

		/// <summary>
		/// Change rotationX property.
		/// </summary>
		RotationX,

		/// <summary>
		/// Change rotationY property.
		/// </summary>
		RotationY,
		
		/// <summary>
		/// Change alpha property.
		/// </summary>
		Alpha,

		/// <summary>
		/// Change the progress of a LoaderFillGear defined in Fairy Editor.
		/// </summary>
		Progress,
	}
}
