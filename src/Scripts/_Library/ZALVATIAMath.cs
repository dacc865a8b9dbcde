/*
 * Curve evaluation helpers built on four consecutive control points and a local parameter t in [0,
 * 1]. Spline holds static formulas for several curve types, plus SplinePos for a point list.
 * Curve_CatmullRom gives the Catmull-Rom position and its first two derivatives, and Curve builds
 * a whole curve from those. Curve keeps a cumulative arc-length table that SetModified rebuilds
 * after every change to the points or to the loop setting. Time and the arc-length Position
 * overloads search that table and refine the result with Newton steps, so they rely on it being
 * current.
 */
using UnityEngine;

namespace ZALVATIA
{
	////////////////////////////////////////////////////////////
	// Spline
	////////////////////////////////////////////////////////////
	public sealed class Spline
	{
		public Spline() { }

		/// <summary>
		/// Catmull-Rom in matrix form: t = 0 gives v1 and t = 1 gives v2, while v0 and v3 only
		/// shape the tangents.
		/// </summary>
		public static Vector3 EvaluateSpline_CatmullRom(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t)
		{
			float t2 = t * t;
			float t3 = t * t2;
			Vector3 result = 0.5f * ( (2 * v1) + (t * (v2 - v0)) + (t2 * (2 * v0 - 5 * v1 + 4 * v2 - v3)) + (t3 * (3 * v1 - 3 * v2 + v3 - v0)) );
			return result;
		}

		public static Vector3 EvaluateSpline_CatmullRom(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t, ref Vector3 direction)
		{
			float t2 = t * t;
			float t3 = t * t2;
			Vector3 result = 0.5f * ( (2 * v1) + (t * (v2 - v0)) + (t2 * (2 * v0 - 5 * v1 + 4 * v2 - v3)) + (t3 * (3 * v1 - 3 * v2 + v3 - v0)) );
			// First derivative of the same cubic with respect to t, not normalised.
			direction = 0.5f * ( (v2 - v0) + (2 * t * (2 * v0 - 5 * v1 + 4 * v2 - v3)) + (3 * t2 * (3 * v1 - 3 * v2 + v3 - v0)) );
			return result;
		}

		public static Vector3 EvaluateSpline_CatmullRom(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t, ref Vector3 direction, ref Vector3 directionChange)
		{
			float t2 = t * t;
			float t3 = t * t2;
			Vector3 result = 0.5f * ( (2 * v1) + (t * (v2 - v0)) + (t2 * (2 * v0 - 5 * v1 + 4 * v2 - v3)) + (t3 * (3 * v1 - 3 * v2 + v3 - v0)) );
			direction = 0.5f * ( (v2 - v0) + (2 * t * (2 * v0 - 5 * v1 + 4 * v2 - v3)) + (3 * t2 * (3 * v1 - 3 * v2 + v3 - v0)) );
			// Second derivative, the same expression as Curve_CatmullRom.Acceleration.
			directionChange = ((2 - 3 * t) * v0) - (5 * v1) + (4 * v2) - v3 + (3 * t * (3 * v1 - 3 * v2 + v3));
			return result;
		}

		public static Vector3 EvaluateSpline_Bezier(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t)
		{
			// Cubic Bezier in nested form: it starts at v0 and ends at v3, with v1 and v2 acting
			// only as handles.
			Vector3 result = v0 + t * ( (-3) * v0 + 3 * v1 + t * ( 3 * v0 - 6 * v1 + 3 * v2 + t * ( (-1) * v0 + 3 * v1 + (-3) * v2 + v3 ) ) );

			return result;
		}

		public static Vector3 EvaluateSpline_QuadraticBezier(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t)
		{
			// Quadratic Bezier over v1, v2 and v3, starting at v1 and ending at v3; v0 is ignored.
			Vector3 result = v1 + t * ( (-2) * v1 + 2 * v2 + t * ( 1 * v1 + (-2) * v2 + v3 ) );

			return result;
		}

		public static Vector3 EvaluateSpline_BSpline(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t)
		{
			// Uniform cubic B-spline: t = 0 gives (v0 + 4 v1 + v2) / 6, so the curve passes near,
			// not through, the control points.
			Vector3 result =
					v0 / 6 + 2 * v1 / 3 + v2 / 6 +
						t * ( -v0 / 2 + v2 / 2 +
						t * ( v0 / 2 - v1 + v2 / 2 +
						t * ( -v0 / 6 + v1 / 2 - v2 / 2 + v3 / 6 ) ) );

			return result;
		}

		public static Vector3 EvaluateSpline_Parabolic(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t)
		{
			// Uniform quadratic B-spline over v0, v1 and v2: t = 0 gives the midpoint of v0 and
			// v1, and t = 1 the midpoint of v1 and v2; v3 is ignored.
			float t1 = t - 1f;
			Vector3 result = 0.5f * ( (t1 * t1 * v0) + v1 + ( t * ( (-2f * t1 * v1) + (t * v2) ) ) );

			return result;
		}

		public static Vector3 EvaluateSpline_Cubic(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t)
		{
			// Equals v1 + (3t² - 2t³)(v2 - v1), an ease-in-out blend from v1 to v2 with zero slope
			// at both ends; v0 and v3 are ignored.
			Vector3 result = v1 + t * t * ( (-3f * v1) + t * ( 2f * v1 - 2f * v2 ) + (3f * v2) );

			return result;
		}

		public static Vector3 EvaluateSpline_KB(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t, float tension, float continuity, float bias)
		{
			// Tension, continuity and bias scale the incoming and outgoing tangents through these
			// four factors; whatever their values, t = 0 gives v1 and t = 1 gives v2.
			float a1 = (1-tension)*(1+continuity)*(1+bias);
			float b1 = (1-tension)*(1-continuity)*(1-bias);
			float c1 = (1-tension)*(1-continuity)*(1+bias);
			float d1 = (1-tension)*(1+continuity)*(1-bias);
			float tm1 = (t-1);
			float tm12 = tm1*tm1;
			Vector3 result = 0.5f *	( 2 * v1 + t * ( a1 * tm12 * (( -v0 ) + v1)  +
						b1 * tm12 * ((-v1) + v2) +
						t * ( (-6 + c1 + 4 * t - c1 * t) * v1 +
						( 6 + d1 + c1 * tm1 - (4 + d1) * t) * v2 +
						d1 * tm1 * v3 ) ) );
			return result;
		}

		public static Vector3 SplinePos(ref Vector3[] vcts, int after, float t)
		{
			int vctCount = vcts.Length;
			if (vctCount < 4)
			{
				return Vector3.zero;
			}
			int curID = Math.Limit(after, 0, vctCount - 1);
			// Neighbour indices are floored at 0 and capped at the last point, so points repeat at
			// the ends: with 5 points and after = 4, the points used are 3, 4, 4, 4.
			int prevID = Mathf.Max(curID - 1, 0);
			int afterID = Mathf.Min(curID + 1, vctCount - 1);
			int after2ID = Mathf.Min(curID + 2, vctCount - 1);
			return Spline.EvaluateSpline_CatmullRom(ref vcts[prevID], ref vcts[curID], ref vcts[afterID], ref vcts[after2ID], t);
		}
	}

	
	////////////////////////////////////////////////////////////
	// CatmullRom specialization
	////////////////////////////////////////////////////////////
	public sealed class Curve_CatmullRom
	{
		public Curve_CatmullRom() { }

		/// <summary>
		/// The same Catmull-Rom cubic as Spline.EvaluateSpline_CatmullRom in nested form; Velocity
		/// and Acceleration below are its first and second derivatives in t.
		/// </summary>
		public static Vector3 Position(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t)
		{
			Vector3 result = v1 +
					t*(-v0/2 + v2/2 +
					t*(v0 - 5*v1/2 + 2*v2 +
					t*(-v0/2 + 3*v1/2 - 3*v2/2 + v3/2) - v3/2 ));
			return result;
		}

		public static Vector3 Velocity(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t)
		{
			Vector3 result = (-0.5f + (2 - 1.5f*t)*t)*v0 + v2/2 +
					t*(-5*v1 + 4*v2 - v3 + t*(9*v1/2 - 9*v2/2 + 3*v3/2));
			return result;
		}

		public static Vector3 Acceleration(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t)
		{
			Vector3 result = (2 - 3*t)*v0 - 5*v1 + 4*v2 - v3 + t*(9*v1 - 9*v2 + 3*v3);
			return result;
		}

		/// <summary>
		/// Magnitude of the velocity; Curve integrates it to get arc length and divides by it in
		/// the Newton steps.
		/// </summary>
		public static float Speed(ref Vector3 v0, ref Vector3 v1, ref Vector3 v2, ref Vector3 v3, float t)
		{
			float result = Vector3.Magnitude(Velocity(ref v0, ref v1, ref v2, ref v3, t));
			return result;
		}
	}

	
	////////////////////////////////////////////////////////////
	// Curve
	////////////////////////////////////////////////////////////
	public sealed class Curve
	{
		/// <summary>
		/// Private copy of the caller's points: SetControlPoints clones the array, so later edits
		/// to the caller's array do not reach the curve.
		/// </summary>
		private Vector3[] ctrlPts = null;
		/// <summary>
		/// Cumulative arc length: entry i is the length before segment i, and entry numSegments is
		/// the total, so the table has numSegments + 1 entries.
		/// </summary>
		private float[] segmentLengths = null;
		private int numSegments = 0;

		// Time-parameterization refinement parameters
		private static readonly int iDegree = 5; // Degree
		/// <summary>
		/// Five-point Gauss-Legendre nodes on [-1, 1], paired with the weights in afCoeff;
		/// ArcLength maps them onto its own interval.
		/// </summary>
		private static readonly float[] afRoot =		// Abscissa
			{	-0.90617985f, -0.53846931f, +0.00000000f, +0.53846931f, +0.90617985f	};
		private static readonly float[] afCoeff =		// Weight
			{	+0.23692688f, +0.47862867f, +0.56888889f, +0.47862867f, +0.23692688f	};

		/// <summary>
		/// Newton iteration limit and error tolerance used by Time(s, Segment); Init sets them to
		/// 10 and 1e-6.
		/// </summary>
		private int refineSteps;
		private float refineEpsilon;
		private bool loopFlag;

		public Curve()
		{
			Init();
		}

        /// <summary>
        /// Copies both arrays, so the new curve and cv can change independently; every field is
        /// copied, so Init is not called.
        /// </summary>
        public Curve( Curve cv )
        {
            ctrlPts = (Vector3[])(cv.ctrlPts.Clone());
            segmentLengths = (float[])(cv.segmentLengths.Clone());
            numSegments = cv.numSegments;
            refineSteps = cv.refineSteps;
            refineEpsilon = cv.refineEpsilon;
            loopFlag = cv.loopFlag;
        }

		public Curve(Vector3[] ctrlPts)
		{
			Init();
			this.SetControlPoints(ctrlPts);
		}
		public Curve(Vector3[] ctrlPts, bool loopFlag)
		{
			Init();
			this.SetControlPoints(ctrlPts, loopFlag);
		}

		public void SetControlPoints(Vector3[] ctrlPts)
		{
			this.ctrlPts = (Vector3[])ctrlPts.Clone();
			SetModified();
		}
		public void SetControlPoints(Vector3[] ctrlPts, bool loopFlag)
		{
			// The flag is set first so that the final SetModified call in SetControlPoints builds
			// the table with the new loop setting.
			LoopFlag = loopFlag;
			SetControlPoints(ctrlPts);
		}
		public void SetControlPoints(Vector3 origin, Vector3[] ctrlPts)
		{
			int numCtrlPts = ctrlPts.Length;
			this.ctrlPts = new Vector3[numCtrlPts];
			for (int i = 0; i < numCtrlPts; i++)
			{
				this.ctrlPts[i] = origin + ctrlPts[i];
			}
			SetModified();
		}

		public bool LoopFlag
		{
			get { return loopFlag; }
			set
			{
				if (loopFlag != value)
				{
					loopFlag = value;
					SetModified();
				}
			}
		}

		public int NumControlPoints
		{
			get { return (ctrlPts != null) ? ctrlPts.Length : 0; }
			// A different count replaces the points with a new all-zero array; the same count
			// keeps the existing points.
			set
			{
				if (ctrlPts == null ||
					ctrlPts.Length != value)
				{
					ctrlPts = new Vector3[value];
					SetModified();
				}
			}
		}

		public int NumSegments
		{
			get { return numSegments; }
		}

		public Vector3 ControlPoint(int ctrlPtIndex)
		{
			return ctrlPts[ctrlPtIndex];
		}

		public void SetControlPoint(int ctrlPtIndex, Vector3 ctrlPt)
		{
			ctrlPts[ctrlPtIndex] = ctrlPt;
			SetModified();
		}

		public void InsertControlPoint(int ctrlPtIndex, Vector3 ctrlPt)
		{
			System.Collections.Generic.List<Vector3> temp = new System.Collections.Generic.List<Vector3>();
			if(ctrlPts != null)
			{
				temp.AddRange (ctrlPts);
			}
			temp.Insert(ctrlPtIndex, ctrlPt);
			ctrlPts = temp.ToArray();
			SetModified();
		}
		public void DeleteControlPoint(int ctrlPtIndex)
		{
			// An index at or past the count is ignored.
			if(ctrlPtIndex < NumControlPoints)
			{
				System.Collections.Generic.List<Vector3> temp = new System.Collections.Generic.List<Vector3>((System.Collections.Generic.IEnumerable<Vector3>) ctrlPts);
				temp.RemoveAt(ctrlPtIndex);
				ctrlPts = temp.ToArray();
				SetModified();
			}
		}


		/// <summary>
		/// Picks the four point indices for a segment. An open curve takes points segment to
		/// segment + 3, limited to the array, so with 6 points segment 0 uses points 0..3 and runs
		/// from point 1 to point 2. A looped curve takes segment - 1 to segment + 2, wrapped around
		/// the count. With no points it returns false and sets all indices to 0.
		/// </summary>
		public bool GetCpi(int segment, out int i0, out int i1, out int i2, out int i3)
		{
			bool validCpi;

			int numCtrlPts = NumControlPoints;
			if (numCtrlPts > 0)
			{
				if (!loopFlag)
				{
					i0 = Math.Limit(segment + 0, 0, numCtrlPts - 1);
					i1 = Math.Limit(segment + 1, 0, numCtrlPts - 1);
					i2 = Math.Limit(segment + 2, 0, numCtrlPts - 1);
					i3 = Math.Limit(segment + 3, 0, numCtrlPts - 1);
				}
				else
				{
					segment %= numCtrlPts;
					i0 = Math.Wrap(segment - 1, 0, numCtrlPts);
					i1 = Math.Wrap(segment + 0, 0, numCtrlPts);
					i2 = Math.Wrap(segment + 1, 0, numCtrlPts);
					i3 = Math.Wrap(segment + 2, 0, numCtrlPts);
				}
				validCpi = true;
			}
			else
			{
				i0 = 0;
				i1 = 0;
				i2 = 0;
				i3 = 0;
				validCpi = false;
			}

			return validCpi;
		}


		public void SetModified()
		{
			// An open curve of n points has max(1, n - 3) segments, so 6 points give 3; a looped
			// curve has n, one starting at each point; no points give 0.
			int newNumSegments = NumControlPoints;
			if (newNumSegments > 0 && !loopFlag)
			{
				newNumSegments = Math.Max(1, newNumSegments - 3);
			}

			numSegments = newNumSegments;
			// With no points this leaves a one-entry table and zero segments, so Length() returns
			// 0.
			segmentLengths = new float[newNumSegments + 1];

			// Initial segment length
			segmentLengths[0] = 0.0f;

			float totalLength = 0.0f;
			for (int i = 0; i < newNumSegments; ++i)
			{
				int i0, i1, i2, i3;
				GetCpi(i, out i0, out i1, out i2, out i3);

				totalLength += ArcLength(i0, i1, i2, i3, 0.0f, 1.0f);
				segmentLengths[i + 1] = totalLength;
			}
		}

		/** Scales and translates the control points so that each coordinate lies in [-1, +1]. */
		public void NormalizeControlPoints()
		{
			Vector3 minPt = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 maxPt = -minPt;
			int numCtrlPts = ctrlPts.Length;
			for (int i = 0; i < numCtrlPts; i++)
			{
				Vector3 pt = ctrlPts[i];
				minPt = Vector3.Min(minPt, pt);
				maxPt = Vector3.Max(maxPt, pt);
			}

			Vector3 invExtents = maxPt - minPt;
			// An axis with zero extent keeps a scale of 1, so every point lands at -1 on that axis
			// and nothing is divided by zero.
			invExtents.x = (invExtents.x != 0f) ? 1f / invExtents.x : 1f;
			invExtents.y = (invExtents.y != 0f) ? 1f / invExtents.y : 1f;
			invExtents.z = (invExtents.z != 0f) ? 1f / invExtents.z : 1f;

			Vector3 half = new Vector3(0.5f, 0.5f, 0.5f);
			Vector3 two = new Vector3(2f, 2f, 2f);
			// Maps min to -1 and max to +1 on each axis: for x from 2 to 6, x = 4 becomes (4 - 2)
			// / 4 = 0.5, then (0.5 - 0.5) * 2 = 0.
			for (int i = 0; i < numCtrlPts; i++)
			{
				Vector3 pt = ctrlPts[i];
				pt -= minPt;
				pt = Vector3.Scale(pt, invExtents);
				pt -= half;
				pt = Vector3.Scale(pt, two);
				ctrlPts[i] = pt;
			}
			SetModified();
		}

		/// <summary>
		/// t is local to the segment and limited to [0, 1]; with no points the result is the zero
		/// vector.
		/// </summary>
		public Vector3 Position(float t, int segment)
		{
			Vector3 result;

			t = Math.Limit(t, 0, 1);

			int i0, i1, i2, i3;
			bool validCpi = GetCpi(segment, out i0, out i1, out i2, out i3);
			if (!validCpi)
			{
				result = Vector3.zero;
			}
			else
			{
				result = Curve_CatmullRom.Position(ref ctrlPts[i0], ref ctrlPts[i1], ref ctrlPts[i2], ref ctrlPts[i3], t);
			}

			return result;
		}

		public Vector3 Position(out Vector3 direction, float t, int segment)
		{
			Vector3 result;

			t = Math.Limit(t, 0, 1);

			int i0, i1, i2, i3;
			bool validCpi = GetCpi(segment, out i0, out i1, out i2, out i3);
			if (!validCpi)
			{
				result = Vector3.zero;
				direction = Vector3.zero;
			}
			else
			{
				result = Curve_CatmullRom.Position(ref ctrlPts[i0], ref ctrlPts[i1], ref ctrlPts[i2], ref ctrlPts[i3], t);
				direction = Curve_CatmullRom.Velocity(ref ctrlPts[i0], ref ctrlPts[i1], ref ctrlPts[i2], ref ctrlPts[i3], t);
			}

			return result;
		}

		/**
    	* Gets the position at a fraction of the entire curve length, where 0 <= 'arc_pos' <= 1.
    	* A unit speed with respect to time produces constant velocity, but with
    	* respect to space this produces non-equidistant point distributions, while
    	* arc-length parametrization produces those when using constant timestep. */
		public Vector3 Position(float t, out int retSegment)
		{
			// Differs from Position(t, segment) only in the out keyword: here t is a fraction of
			// the whole curve, turned into a distance and then into a segment and a local t by the
			// arc-length search.
			float s = Math.Limit(t, 0, 1) * Length();
			int segment;
			float tLocal = Time(s, out segment);
			retSegment = segment;

			return Position(tLocal, segment);
		}

		public Vector3 Position(out Vector3 direction, float t, out int retSegment)
		{
			float s = Math.Limit(t, 0, 1) * Length();
			int segment;
			float tLocal = Time(s, out segment);
			retSegment = segment;

			return Position(out direction, tLocal, segment);
		}

		/** Parametrization */
		public float Time(float s, int Segment)
		{
			float t;

			int i0, i1, i2, i3;
			// s is a distance from the segment start; the first guess, s / Length(Segment),
			// assumes constant speed along the segment.
			if (!GetCpi(Segment, out i0, out i1, out i2, out i3))
			{
				t = 0.0f;
			}
			else
			{
				// Guess
				t = s / Length(Segment);

				// Refine
				for (int iter = 0; iter < refineSteps; ++iter)
				{
					// Newton-Raphson on f(t) = arc length from 0 to t minus s, whose derivative is
					// the speed at t; it stops after refineSteps tries or once the error is below
					// refineEpsilon.
					float err = ArcLength(i0, i1, i2, i3, 0.0f, t) - s;
					if (Mathf.Abs(err) < refineEpsilon)
					{
						break;
					}

					// Newton-Raphson refinement
					t -= err / Curve_CatmullRom.Speed(ref ctrlPts[i0], ref ctrlPts[i1], ref ctrlPts[i2], ref ctrlPts[i3], t);
				}//for
			}

			return t;
		}
		/** Parametrization */
		public float Time(float s, out int retSegment)
		{
			int segment;
			float t;

			if (NumControlPoints == 0)
			{
				segment = 0;
				t = -0.0f;
			}
			else
			{

				// Binary search for the first table entry, from 1 to NumSegments, that is at least
				// s. With entries {0, 2, 5, 9} and s = 4: mid 2 (5 >= 4) sets hit = 2, then mid 1
				// (2 < 4) moves low to 2, so the point lies in segment 1 at local distance 4 - 2 =
				// 2.
				int low = 1;
				int high = NumSegments;
				int mid, hit = NumSegments + 1;
				do
				{
					mid = (low + high) >> 1;  // <==> (low+high)/2
					if (segmentLengths[mid] < s)
					{
						low = mid + 1;
					}
					else
					{
						hit = mid;
						high = mid - 1;
					}
				} while (low <= high);


				// A negative s maps to the start of segment 0; an s past the total length leaves
				// hit at NumSegments + 1 and reports the last segment with t = -1.
				if (s < 0)
				{
					segment = 0;
					t = -0.0f;
				}
				else if (hit > NumSegments)
				{
					segment = NumSegments - 1;
					t = -1.0f;
				}
				else
				{
					segment = hit - 1;
					float sLocal = s - segmentLengths[segment];
					t = Time(sLocal, segment);
				}
			}

			retSegment = segment;
			return t;
		}


		/// <summary>
		/// Distance along the curve before the given segment, or 0 for an index outside
		/// 0..NumSegments - 1.
		/// </summary>
		public float LengthToSegment(int segment)
		{
			float lengthToSegment;

			if (segment < 0 || segment >= NumSegments)
			{
				lengthToSegment = 0;
			}
			else
			{
				lengthToSegment = segmentLengths[segment];
			}

			return lengthToSegment;
		}

		public float Length(int segment)
		{
			float length;

			if (segment < 0 || segment >= NumSegments)
			{
				length = 0;
			}
			else
			{
				length = segmentLengths[segment + 1] - segmentLengths[segment];
			}

			return length;
		}

		/// <summary>
		/// Total length, read from the last table entry; returns 0 when there are no segments,
		/// which also covers a table that has not been built yet.
		/// </summary>
		public float Length()
		{
			float length;

			int numSeg = NumSegments;
			if (numSeg == 0)
			{
				length = 0;
			}
			else
			{
				length = segmentLengths[numSeg];
			}
			return length;
		}

		public float ArcLength(int i0, int i1, int i2, int i3, float a, float b)
		{
			// Gauss quadrature
			// http://en.wikipedia.org/wiki/Gaussian_quadrature
			// http://mathworld.wolfram.com/GaussianQuadrature.html

			float c0 = 0.5f * (b - a);
			// Maps each node x in [-1, 1] to c0 * x + c1 in [a, b] and scales the weighted speed
			// sum by c0 = (b - a) / 2; for a = 0 and b = 1 the outer nodes fall near t = 0.047 and
			// t = 0.953.
			float c1 = 0.5f * (b + a);
			float length = 0.0f;
			for (int i = 0; i < iDegree; i++)
			{
				length += afCoeff[i] * Curve_CatmullRom.Speed(ref ctrlPts[i0], ref ctrlPts[i1], ref ctrlPts[i2], ref ctrlPts[i3], c0 * afRoot[i] + c1);
			}
			return length * c0;
		}

		/// <summary>
		/// Default refinement settings and an open curve with no segments.
		/// </summary>
		private void Init()
		{
			refineSteps = 10; // Default numerical refinement parameters
			refineEpsilon = 1E-6f;
			loopFlag = false;
			numSegments = 0;
		}
	}
}
