namespace ZALVATIA
{
	// How content of a natural size is scaled to fill the room it is given (images).
	public static class UIContent
	{
		public enum Stretch
		{
			None,
			Fill,
			Uniform,
			UniformToFill
		}

		public enum StretchDirection
		{
			UpOnly,
			DownOnly,
			Both
		}

		// The horizontal and vertical scale that fits contentSize into availableSize. Unbounded
		// room in one direction lets the other decide; uniform stretches keep the aspect ratio.
		public static Size ComputeScaleFactor(Size availableSize, Size contentSize, Stretch stretch, StretchDirection stretchDirection)
		{
			float scaleX = 1.0f;
			float scaleY = 1.0f;
			bool widthBound = !float.IsPositiveInfinity(availableSize.width);
			bool heightBound = !float.IsPositiveInfinity(availableSize.height);
			if (stretch != Stretch.None && (widthBound || heightBound))
			{
				scaleX = contentSize.width == 0.0f ? 0.0f : availableSize.width / contentSize.width;
				scaleY = contentSize.height == 0.0f ? 0.0f : availableSize.height / contentSize.height;
				if (!widthBound)
				{
					scaleX = scaleY;
				}
				else if (!heightBound)
				{
					scaleY = scaleX;
				}
				else
				{
					switch (stretch)
					{
						case Stretch.Uniform:
							scaleX = scaleY = System.Math.Min(scaleX, scaleY);
							break;
						case Stretch.UniformToFill:
							scaleX = scaleY = System.Math.Max(scaleX, scaleY);
							break;
					}
				}
				switch (stretchDirection)
				{
					case StretchDirection.UpOnly:
						scaleX = System.Math.Max(1.0f, scaleX);
						scaleY = System.Math.Max(1.0f, scaleY);
						break;
					case StretchDirection.DownOnly:
						scaleX = System.Math.Min(1.0f, scaleX);
						scaleY = System.Math.Min(1.0f, scaleY);
						break;
				}
			}
			return new Size(scaleX, scaleY);
		}
	}
}
