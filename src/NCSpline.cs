/*
 * Fits a cubic spline through 3D control points, solving each axis separately for per-segment
 * cubics, then samples every cubic at a fixed granularity into a polyline with chord lengths and a
 * total arc length. AddPoint fills mPoints and three coordinate lists that are kept
 * index-for-index in step, but derived data is rebuilt only when RegenerateSplines runs, either
 * directly, through the regenerate flag, through SetGranularity or through the editing methods.
 * Queries take a distance along the curve, find the segment holding it from the sampled lengths,
 * and evaluate that segment's cubics at the local fraction. Closed mode wraps distances and solves
 * a periodic system; open mode clamps.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

internal class NCSpline
{
    /// <summary>
    /// Starting value for nearest-point searches, larger than any distance those searches are
    /// expected to compare.
    /// </summary>
    private const float MAX_FLOAT = 1e37f;

    /// <summary>
    /// One cubic per segment and axis, rebuilt by RegenerateSplines; entry i spans control points i
    /// and i+1, and in closed mode one extra entry spans the last point back to the first.
    /// </summary>
    private List<Cubic> mXCubics;
    private List<Cubic> mYCubics;
    private List<Cubic> mZCubics;

    /// <summary>
    /// Per-axis copies of mPoints fed to the solvers; every edit must change all four lists
    /// together so their indices keep matching.
    /// </summary>
    private List<float> mXCoords;
    private List<float> mYCoords;
    private List<float> mZCoords;

    /// <summary>
    /// mSpline holds the sampled polyline: one start sample plus granularity samples per segment.
    /// </summary>
    private List<Vector3> mPoints;
    private List<Vector3> mSpline;

    /// <summary>
    /// Sampled length per segment; Lengths2 has one entry per sample chord; the cumulative list
    /// holds segment start distances plus the total.
    /// </summary>
    private List<float> mSplineSegmentLengths;
    private List<float> mSplineSegmentLengths2;
    private List<float> mSplineSegmentLengthsCummulative;
    private float mArcLength = 0.0f;
    /// <summary>
    /// Samples taken per segment when the polyline is rebuilt.
    /// </summary>
    private int mGranularity = 48;

    private bool mClosed = false;

    public NCSpline()
    {
        mArcLength = 0.0f;
        mGranularity = 48;
        mClosed = false;
        InitLists();
    }

    /// <summary>
    /// Places num_curves + 1 points from startPos to endPos: the two ends plus num_curves - 1
    /// evenly spaced interior points pushed sideways. No regeneration follows the last AddPoint, so
    /// RegenerateSplines must be called before any query returns curve data.
    /// </summary>
    public NCSpline(Vector3 startPos, Vector3 endPos, int num_curves, float trajstepx, int granularity)
    {
        InitLists();

        mArcLength = 0.0f;
        mGranularity = 48;
        mClosed = false;

        Vector3 dir = endPos - startPos;
        dir.Normalize();
        // The sideways axis lies perpendicular to both the travel direction and world up; for
        // travel along z it is (-1, 0, 0).
        Vector3 outvector = Vector3.Cross(dir, Vector3.up);

        outvector.Normalize();

        // This regenerates while no points exist yet, so only the stored granularity matters here.
        SetGranularity(granularity);

        // Start point
        this.AddPoint(new Vector3(startPos.x, startPos.y, startPos.z));

        // Example: start (0,0,0), end (0,0,30), num_curves 3 gives segmentLength 10, so interior
        // points sit at z 10 and z 20.
        float segmentLength = (endPos - startPos).magnitude / num_curves;
        for (int i = 1; i < num_curves; ++i)
        {
            // (i % 3) - 1 cycles 0, +1, -1 for i = 1, 2, 3, so the offsets run 0, +trajstepx,
            // -trajstepx and then repeat.
            float delta = trajstepx * ((i % 3) - 1);
            Vector3 controlPoint = dir * segmentLength * i + outvector * delta + startPos;

            AddPoint(controlPoint);
        }

        // End point
        this.AddPoint(new Vector3(endPos.x, endPos.y, endPos.z));
    }

    private void InitLists()
    {
        mXCubics = new List<Cubic>();
        mYCubics = new List<Cubic>();
        mZCubics = new List<Cubic>();

        mXCoords = new List<float>();
        mYCoords = new List<float>();
        mZCoords = new List<float>();

        mPoints = new List<Vector3>();
        mSpline = new List<Vector3>();

        mSplineSegmentLengths = new List<float>();
        mSplineSegmentLengths2 = new List<float>();
        mSplineSegmentLengthsCummulative = new List<float>();
    }

    /// <summary>
    /// Rebuilds the point list back to front; ClearAllPoints regenerates on the empty list, and the
    /// re-added points are not regenerated afterwards.
    /// </summary>
    private void Reverse()
    {
        List<Vector3> inv = new List<Vector3>(mPoints);

        ClearAllPoints();

        for (int i = 0; i < inv.Count; i++)
        {
            this.AddPoint(inv[inv.Count - i - 1]);
        }
    }

    /// <summary>
    /// With regenerate false the cubics, samples and lengths stay as they were until
    /// RegenerateSplines runs.
    /// </summary>
    public void AddPoint(Vector3 thePoint, bool regenerate)
    {
        mXCoords.Add(thePoint.x);
        mYCoords.Add(thePoint.y);
        mZCoords.Add(thePoint.z);

        mPoints.Add(thePoint);

        if (regenerate)
        {
            RegenerateSplines();
        }
    }

    public void AddPoint(Vector3 thePoint)
    {
        this.AddPoint(thePoint, false);
    }

    /// <summary>
    /// Closed curves wrap: with arc length 10, -3 becomes 7 and 23 becomes 3. Open curves clamp to
    /// the range from 0 to the arc length.
    /// </summary>
    float NormalizeDistanceOnSpline(float d)
    {
        if (mClosed)
        {
            while (d < 0)
                d += mArcLength;
            while (d > mArcLength)
                d -= mArcLength;
            return d;
        }
        else
        {
            return Mathf.Clamp(d, 0f, mArcLength);
        }
    }

    /// <summary>
    /// Walks the segments, subtracting each sampled length until the remainder goes negative, then
    /// adds that length back to get the offset inside segment i. With lengths [4, 6] and a distance
    /// of 5, the remainder is 1 in segment 1, so u = 1/6. A distance equal to the full length never
    /// breaks out of the loop and yields zero.
    /// </summary>
    Vector3 GetTangentAt(float theLength)
    {
        if (mXCubics.Count == 0)
        {
            return Vector3.zero;
        }

        if (mSpline.Count == 0)
        {
            return Vector3.zero;
        }

        float length = NormalizeDistanceOnSpline(theLength);

        int i = 0;
        for (; i < mSplineSegmentLengths.Count; i++)
        {
            length -= mSplineSegmentLengths[i];
            if (length < 0.0f)
            {
                length += mSplineSegmentLengths[i];
                break;
            }
        }

        if (i < mSplineSegmentLengths.Count)
        {
            // Normalized parameter on segment i
            float u = length / mSplineSegmentLengths[i];
            Vector3 tg = new Vector3(mXCubics[i].tangent(u), mYCubics[i].tangent(u), mZCubics[i].tangent(u));
            tg.Normalize();

            return new Vector3(tg.x, tg.y, tg.z);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Distances at or past the arc length return the last control point directly. Otherwise it
    /// uses the same segment walk as GetTangentAt. u is the fraction of the segment's sampled
    /// length, passed as the cubic's own parameter, so equal distance steps give only roughly equal
    /// spacing on the curve.
    /// </summary>
    public Vector3 GetPointAt(float theDistanceOnTheSpline)
    {
        if (mPoints.Count == 0)
        {
            return Vector3.zero;
        }

        if (mSpline.Count == 0)
        {
            return mPoints.Last();
        }

        if (theDistanceOnTheSpline >= GetArcLength())
        {
            return mPoints.Last();
        }

        float length = NormalizeDistanceOnSpline(theDistanceOnTheSpline);

        int i = 0;
        for (; i < mSplineSegmentLengths.Count; i++)
        {
            length -= mSplineSegmentLengths[i];
            if (length < 0.0f)
            {
                length += mSplineSegmentLengths[i];
                break;
            }
        }

        if (i < mSplineSegmentLengths.Count)
        {
            // Normalized parameter on segment i
            float u = length / mSplineSegmentLengths[i];
            return new Vector3(mXCubics[i].eval(u), mYCubics[i].eval(u), mZCubics[i].eval(u));
        }

        return mPoints.Last();
    }

    /// <summary>
    /// Walks individual sample chords instead of whole segments and interpolates linearly between
    /// neighbouring samples, so the result lies on the polyline rather than on the cubic.
    /// </summary>
    public Vector3 GetPointAt2(float theDistanceOnTheSpline)
    {
        if (mPoints.Count == 0)
        {
            return Vector3.zero;
        }

        if (mSpline.Count == 0)
        {
            return mPoints.Last();
        }

        if (theDistanceOnTheSpline >= GetArcLength())
        {
            return mPoints.Last();
        }

        float length = NormalizeDistanceOnSpline(theDistanceOnTheSpline);

        int i = 0;
        for (; i < mSplineSegmentLengths2.Count; i++)
        {
            length -= mSplineSegmentLengths2[i];
            if (length < 0.0f)
            {
                length += mSplineSegmentLengths2[i];
                break;
            }
        }

        if (i < mSplineSegmentLengths2.Count - 1)
        {
            // Normalized parameter on segment i
            float u = length / mSplineSegmentLengths2[i];
            // Chord i in mSplineSegmentLengths2 joins samples i and i + 1 because both lists are
            // filled in the same loop, with mSpline one entry ahead.
            return Vector3.Lerp(mSpline[i], mSpline[i + 1], u);
        }

        return mPoints.Last();
    }

    /// <summary>
    /// Writes the point into pp[0] and the unit tangent into pp[1], allocating pp when it is null;
    /// both stay zero when there is nothing to sample. It finds the segment by bisection over the
    /// cumulative lengths. With cumulative [0, 4, 10, 15] and length 12, the first probe i = 1
    /// fails and sets lo = 1. The next probe i = 2 brackets 12 between 10 and 15, so u = 2/5.
    /// </summary>
    public void GetPointAndTangentAt(float theDistanceOnTheSpline, ref Vector3[] pp)
    {
        if (pp == null)
            pp = new Vector3[2];

        pp[0] = Vector3.zero;
        pp[1] = Vector3.zero;

        if (mPoints.Count == 0)
        {
            return;
        }

        if (mSpline.Count == 0)
        {
            return;
        }

        float length = NormalizeDistanceOnSpline(theDistanceOnTheSpline);

        int j = 0, lo = 0, hi = mSplineSegmentLengths.Count, i = (hi + lo) / 2;
        for (; ; )
        {
            if (length >= mSplineSegmentLengthsCummulative[i] && length <= mSplineSegmentLengthsCummulative[i + 1])
                break;
            else if (length >= mSplineSegmentLengthsCummulative[i])
                lo = i;
            else
                hi = i;

            i = (hi + lo) / 2;
            // The search also stops when it reaches the first or last segment, so distances at the
            // ends settle there.
            if (i == 0 || i == mSplineSegmentLengths.Count - 1)
                break;
        }

        j = i;

        length -= mSplineSegmentLengthsCummulative[i];

        if (j < mSplineSegmentLengths.Count)
        {
            // Normalized parameter on segment i
            float u = length / mSplineSegmentLengths[j];
            pp[0] = new Vector3(mXCubics[j].eval(u), mYCubics[j].eval(u), mZCubics[j].eval(u));

            pp[1] = new Vector3(mXCubics[j].tangent(u), mYCubics[j].tangent(u), mZCubics[j].tangent(u));
            pp[1].Normalize();
        }
    }

    public void RegenerateSplines()
    {
        // Both solvers need at least three values, so a two-point list gets its midpoint inserted;
        // the curve stays straight.
        if (mPoints.Count == 2)
        {
            Vector3 p0 = mPoints[0];
            Vector3 p1 = mPoints[1];
            Vector3 m = (p0 + p1) * (0.5f);

            mPoints.Clear();
            mXCoords.Clear();
            mYCoords.Clear();
            mZCoords.Clear();
            AddPoint(p0);
            AddPoint(m);
            AddPoint(p1);
        }

        if (mClosed)
        {
            RegenerateClosedSpline(ref mXCoords, ref mXCubics);
            RegenerateClosedSpline(ref mYCoords, ref mYCubics);
            RegenerateClosedSpline(ref mZCoords, ref mZCubics);
        }
        else
        {
            RegenerateSpline(ref mXCoords, ref mXCubics);
            RegenerateSpline(ref mYCoords, ref mYCubics);
            RegenerateSpline(ref mZCoords, ref mZCubics);
        }

        mSpline.Clear();
        mSplineSegmentLengths.Clear();
        mSplineSegmentLengths2.Clear();
        int granularity = mGranularity;
        // With fewer than three points no cubics exist, mSpline stays empty and mArcLength keeps
        // its previous value.
        if (mXCubics.Count > 0)
        {
            mArcLength = 0.0f;

            // The first sample is the curve start; each inner step below adds the sample at u = (j
            // + 1) / granularity and the chord to the previous one.
            mSpline.Add(new Vector3(mXCubics[0].eval(0), mYCubics[0].eval(0), mZCubics[0].eval(0)));
            for (int i = 0; i < mXCubics.Count; i++)
            {
                mSplineSegmentLengths.Add(0.0f);
                for (int j = 0; j < granularity; j++)
                {
                    float u = (float)(j + 1) / (float)granularity;
                    mSpline.Add(new Vector3(mXCubics[i].eval(u), mYCubics[i].eval(u), mZCubics[i].eval(u)));

                    // Segment i's samples occupy indices i*g+1 to (i+1)*g, so index is the
                    // previous sample. With g = 48, segment 1, j = 0 measures sample 48 to sample
                    // 49.
                    int index = i * granularity + j;
                    float l = Vector3.Distance(mSpline[index], mSpline[index + 1]);
                    mSplineSegmentLengths[i] += l;
                    mArcLength += l;
                    mSplineSegmentLengths2.Add(l);
                }
            }
        }

        MakeSplineSegmentLengthsCummulative();
    }

    /// <summary>
    /// Solves the periodic system for the derivative at every point: 4 on the diagonal, 1 beside
    /// it, corner entries joining the first and last rows, and right side 3*(p[i+1] - p[i-1]) with
    /// wrap-around. The forward pass eliminates the subdiagonal while alpha tracks fill-in in the
    /// last column. sub, diag and rhsP fold the last row's corner terms into its diagonal and right
    /// side.
    /// </summary>
    void RegenerateClosedSpline(ref List<float> theInput, ref List<Cubic> theOutput)
    {
        theOutput.Clear();

        if (theInput.Count < 3)
        {
            return;
        }

        int n = theInput.Count - 1;

        float[] alpha = new float[n + 1];
        float[] beta = new float[n + 1];
        float[] rhs = new float[n + 1];
        float[] vx = new float[n + 1];

        alpha[1] = beta[1] = 0.25f;
        float fac = 0.25f;
        rhs[0] = fac * 3.0f * (theInput[1] - theInput[n]);
        float diag = 4.0f;
        float sub = 1.0f;
        float rhsP = 3.0f * (theInput[0] - theInput[n - 1]);
        for (int i = 1; i < n; i++)
        {
            beta[i + 1] = fac = 1.0f / (4.0f - beta[i]);
            alpha[i + 1] = -fac * alpha[i];
            rhs[i] = fac * (3.0f * (theInput[i + 1] - theInput[i - 1]) - rhs[i - 1]);
            diag -= sub * alpha[i];
            rhsP -= sub * rhs[i - 1];
            sub = -beta[i] * sub;
        }
        diag -= (sub + 1.0f) * (beta[n] + alpha[n]);
        rhs[n] = rhsP - (sub + 1.0f) * rhs[n - 1];

        // The last unknown comes first, and every earlier one is then recovered from its successor
        // and from vx[n] through the corner column.
        vx[n] = rhs[n] / diag;
        vx[n - 1] = rhs[n - 1] - (beta[n] + alpha[n]) * vx[n];
        for (int i = n - 2; i >= 0; --i)
        {
            vx[i] = rhs[i] - beta[i + 1] * vx[i + 1] - alpha[i + 1] * vx[n];
        }

        for (int i = 0; i < n; i++)
        {
            theOutput.Add(new Cubic(theInput[i],
            vx[i],
            3.0f * (theInput[i + 1] - theInput[i]) - 2.0f * vx[i] - vx[i + 1],
            2.0f * (theInput[i] - theInput[i + 1]) + vx[i] + vx[i + 1]));
        }
        // The extra closing segment runs from the last point back to the first, using their
        // derivatives.
        theOutput.Add(new Cubic(theInput[n],
        vx[n],
        3.0f * (theInput[0] - theInput[n]) - 2.0f * vx[n] - vx[0],
        2.0f * (theInput[n] - theInput[0]) + vx[n] + vx[0]));
    }

    /// <summary>
    /// Solves the natural-end tridiagonal system for the derivatives: rows [2,1], [1,4,1], ...,
    /// [1,2], with right sides from point differences. alpha holds reciprocal reduced pivots, beta
    /// holds the reduced right sides, and back substitution gives vx. Example: inputs 0, 1, 2 give
    /// alpha 0.5, 2/7, 7/12, beta 1.5, 9/7, 1, and every vx equals 1, so the cubic terms vanish and
    /// the segments are straight.
    /// </summary>
    void RegenerateSpline(ref List<float> theInput, ref List<Cubic> theOutput)
    {
        theOutput.Clear();

        if (theInput.Count < 3)
        {
            return;
        }

        int n = theInput.Count - 1;

        float[] alpha = new float[n + 1];
        float[] beta = new float[n + 1];
        float[] vx = new float[n + 1];

        alpha[0] = 0.5f;
        for (int i = 1; i < n; i++)
        {
            alpha[i] = 1.0f / (4.0f - alpha[i - 1]);
        }
        alpha[n] = 1.0f / (2.0f - alpha[n - 1]);

        beta[0] = 3.0f * (theInput[1] - theInput[0]) * alpha[0];
        for (int i = 1; i < n; i++)
        {
            beta[i] = (3.0f * (theInput[i + 1] - theInput[i - 1]) - beta[i - 1]) * alpha[i];
        }
        beta[n] = (3.0f * (theInput[n] - theInput[n - 1]) - beta[n - 1]) * alpha[n];

        vx[n] = beta[n];
        for (int i = n - 1; i >= 0; i--)
        {
            vx[i] = beta[i] - alpha[i] * vx[i + 1];
        }

        // Coefficients of a + b*u + c*u^2 + d*u^3 that hit theInput[i] at u = 0 and theInput[i+1]
        // at u = 1 with slopes vx[i] and vx[i+1].
        for (int i = 0; i < n; i++)
        {
            theOutput.Add(new Cubic(theInput[i],
            vx[i],
            3.0f * (theInput[i + 1] - theInput[i]) - 2.0f * vx[i] - vx[i + 1],
            2.0f * (theInput[i] - theInput[i + 1]) + vx[i] + vx[i + 1]));
        }
    }

    /// <summary>
    /// Returns the distance along the curve nearest to thePoint. It finds the nearest sample from
    /// index 1 onward, projects onto the chord ending at that sample, and sums the lengths before
    /// it.
    /// </summary>
    float GetClosestPointOnSegmentToPoint(Vector3 thePoint)
    {
        if (mSpline.Count == 0)
        {
            return 0;
        }
        float minDist = MAX_FLOAT;
        int id = -1;
        for (int i = 1; i < mSpline.Count; i++)
        {
            float dist = Mathf.Sqrt((thePoint.x - mSpline[i].x) * (thePoint.x - mSpline[i].x) + (thePoint.y - mSpline[i].y) * (thePoint.y - mSpline[i].y) + (thePoint.z - mSpline[i].z) * (thePoint.z - mSpline[i].z));
            if (dist < minDist)
            {
                minDist = dist;
                id = i;
            }
        }
        if (id > 0)
        {
            // Samples 1 to g belong to segment 0, hence the id - 1. Example with g = 48 and id =
            // 50: si = 1 and di = 2. The sum is segment 0's length plus chord 48-49 plus u times
            // chord 49-50.
            int si = (id - 1) / mGranularity;
            float u = GetMinUFromLineAB(mSpline[id - 1], mSpline[id], thePoint);
            int di = id % mGranularity;
            float pos = 0;
            for (int i = 0; i < si; i++)
            {
                pos += mSplineSegmentLengths[i];
            }
            int baseid = si * mGranularity;
            for (int i = baseid + 1; i < baseid + di; i++)
            {
                pos += Mathf.Sqrt((mSpline[i].x - mSpline[i - 1].x) * (mSpline[i].x - mSpline[i - 1].x) + (mSpline[i].y - mSpline[i - 1].y) * (mSpline[i].y - mSpline[i - 1].y) + (mSpline[i].z - mSpline[i - 1].z) * (mSpline[i].z - mSpline[i - 1].z));
            }
            pos += u * Mathf.Sqrt((mSpline[id].x - mSpline[id - 1].x) * (mSpline[id].x - mSpline[id - 1].x) + (mSpline[id].y - mSpline[id - 1].y) * (mSpline[id].y - mSpline[id - 1].y) + (mSpline[id].z - mSpline[id - 1].z) * (mSpline[id].z - mSpline[id - 1].z));
            return pos;
        }
        return 0;
    }

    float GetMinDistanceFromLineAB(Vector3 A, Vector3 B, Vector3 C)
    {
        float dx = B.x - A.x;
        float dy = B.y - A.y;
        float dz = B.z - A.z;

        float u = GetMinUFromLineAB(A, B, C);
        float x = A.x + u * dx;
        float y = A.y + u * dy;
        float z = A.z + u * dz;

        return Mathf.Sqrt((C.x - x) * (C.x - x) + (C.y - y) * (C.y - y) + (C.z - z) * (C.z - z));
    }

    /// <summary>
    /// Projection parameter dot(C - A, B - A) / |B - A|^2; it is 0 at A and 1 at B, and it is not
    /// clamped, so it can fall outside that range.
    /// </summary>
    float GetMinUFromLineAB(Vector3 A, Vector3 B, Vector3 C)
    {
        //Dot product
        float ax = B.x - A.x;
        float bx = C.x - A.x;
        float ay = B.y - A.y;
        float by = C.y - A.y;
        float az = B.z - A.z;
        float bz = C.z - A.z;
        float axx = ax * ax;
        float ayy = ay * ay;
        float azz = az * az;
        return (bx * ax + by * ay + bz * az) / (axx + ayy + azz);
    }

    /// <summary>
    /// Compares squared distances. When range is positive, points farther than range are skipped,
    /// so the result is the nearest point within range or -1.
    /// </summary>
    int GetControlPointIdNear(Vector3 thePoint, ref float range)
    {
        float minDist = range > 0 ? range * range * 10 : MAX_FLOAT;
        int id = -1;
        for (int i = 0; i < mPoints.Count; i++)
        {
            float dist = (thePoint.x - mPoints[i].x) * (thePoint.x - mPoints[i].x) + (thePoint.y - mPoints[i].y) * (thePoint.y - mPoints[i].y) + (thePoint.z - mPoints[i].z) * (thePoint.z - mPoints[i].z);
            if (dist < minDist)
            {
                if (range > 0 && dist > range * range)
                    continue;
                minDist = dist;
                id = i;
            }
        }

        return id;
    }

    /// <summary>
    /// Returns the segment of the nearest sample, or -1 when no sample lies within 20 units. With g
    /// = 48, sample 100 maps to segment 2.
    /// </summary>
    int GetSegmentIdNear(Vector3 thePoint)
    {
        float minDist = MAX_FLOAT;
        int id = -1;
        for (int i = 0; i < mSpline.Count; i++)
        {
            float dist = Mathf.Sqrt((thePoint.x - mSpline[i].x) * (thePoint.x - mSpline[i].x) + (thePoint.y - mSpline[i].y) * (thePoint.y - mSpline[i].y) + (thePoint.z - mSpline[i].z) * (thePoint.z - mSpline[i].z));
            if (dist < minDist)
            {
                minDist = dist;
                id = i;
            }
        }
        if (id >= 0 && minDist < 20)
        {
            return id / mGranularity;
        }
        return -1;
    }

    Vector3 GetControlPoint(int theControlPointId)
    {
        if (theControlPointId < mPoints.Count)
        {
            return mPoints[theControlPointId];
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Changes all four parallel lists together and regenerates at once.
    /// </summary>
    void SetControlPoint(int theControlPointId, Vector3 thePoint)
    {
        if (theControlPointId >= 0 && theControlPointId < mPoints.Count)
        {
            mPoints[theControlPointId] = thePoint;
            mXCoords[theControlPointId] = thePoint.x;
            mYCoords[theControlPointId] = thePoint.y;
            mZCoords[theControlPointId] = thePoint.z;
            RegenerateSplines();
        }
    }

    /// <summary>
    /// Inserts the segment's midpoint (u = 0.5) as a new control point, with each coordinate
    /// truncated toward zero to an integer.
    /// </summary>
    void BisectSegment(int theSplineSegmentId)
    {
        if (theSplineSegmentId >= 0 && theSplineSegmentId < mXCubics.Count)
        {
            int xx = (int)mXCubics[theSplineSegmentId].eval(0.5f);
            int yy = (int)mYCubics[theSplineSegmentId].eval(0.5f);
            int zz = (int)mZCubics[theSplineSegmentId].eval(0.5f);
            Vector3 p = new Vector3(xx, yy, zz);

            List<Vector3> temp = new List<Vector3>();
            // Points after the segment start are popped onto temp in reverse order and then
            // re-added from temp's end. For P0 to P3 and segment 1, this yields P0, P1, M, P2, P3.
            for (int i = mPoints.Count - 1; i > theSplineSegmentId; i--)
            {
                temp.Add(mPoints.Last());
                mPoints.RemoveAt(mPoints.Count - 1);
                mXCoords.RemoveAt(mXCoords.Count - 1);
                mYCoords.RemoveAt(mYCoords.Count - 1);
                mZCoords.RemoveAt(mZCoords.Count - 1);
            }

            AddPoint(p);
            while (temp.Count > 0)
            {
                AddPoint(temp.Last());
                temp.RemoveAt(temp.Count - 1);
            }

            RegenerateSplines();
        }
    }

    /// <summary>
    /// Collects every other point in reverse order, then re-adds them from the end of temp, so the
    /// original order is kept without the deleted point.
    /// </summary>
    void DeleteControlPoint(int theControlPointId)
    {
        if (theControlPointId >= 0 && theControlPointId < mPoints.Count)
        {
            List<Vector3> temp = new List<Vector3>();
            for (int i = mPoints.Count - 1; i >= 0; i--)
            {
                if (i != theControlPointId)
                {
                    temp.Add(mPoints[i]);
                }
            }

            ClearAllPoints();

            while (temp.Count > 0)
            {
                AddPoint(temp.Last());
                temp.RemoveAt(temp.Count - 1);
            }

            RegenerateSplines();
        }
    }

    /// <summary>
    /// mArcLength is reset here because RegenerateSplines leaves it unchanged when no cubics can be
    /// built.
    /// </summary>
    void ClearAllPoints()
    {
        mPoints.Clear();
        mXCoords.Clear();
        mYCoords.Clear();
        mZCoords.Clear();

        mArcLength = 0.0f;

        RegenerateSplines();
    }

    /// <summary>
    /// Replaces the control points with samples taken every step along the arc, each pushed
    /// sideways by the amplitude with alternating sign. random picks each magnitude from 0 to
    /// amplitude.
    /// </summary>
    void Vibrate(float step, float amplitude, bool random)
    {
        List<Vector3> pos = new List<Vector3>();
        float t = 0.0f;
        int count = 0;
        while (t < GetArcLength())
        {
            Vector3 tg = GetTangentAt(t);
            Vector3 dir = new Vector3(tg.x, tg.y, tg.z);
            dir.Normalize();

            Vector3 normal = Vector3.Cross(dir, Vector3.up);

            float a = (random) ? UnityEngine.Random.Range(0.0f, amplitude) : amplitude;
            if (count % 2 != 0)
            {
                a *= -1.0f;
            }

            tg = GetPointAt(t);
            Vector3 v = new Vector3(tg.x, tg.y, tg.z) + normal * a;

            pos.Add(new Vector3(v.x, v.y, v.z));

            t += step;

            count++;
        }

        // (count - 1) * step < 0.75 * step holds only for count 0 or 1, so the curve end is added
        // only when at most one sample was taken.
        if ((count - 1) * step < step * 0.75f)
        {
            pos.Add(GetPointAt(GetArcLength()));
        }

        ClearAllPoints();
        for (int i = 0; i < pos.Count; i++)
        {
            AddPoint(pos[i]);
        }

        RegenerateSplines();
    }

    /// <summary>
    /// Entry i is the distance at which segment i starts, plus a final total. Lengths [4, 6, 5]
    /// give [0, 4, 10, 15].
    /// </summary>
    void MakeSplineSegmentLengthsCummulative()
    {
        mSplineSegmentLengthsCummulative.Clear();
        float s = 0;
        for (int i = 0; i < mSplineSegmentLengths.Count; i++)
        {
            mSplineSegmentLengthsCummulative.Add(s);
            s += mSplineSegmentLengths[i];
        }
        mSplineSegmentLengthsCummulative.Add(s);
    }

    /// <summary>
    /// 0 maps to the start and 1 to the full arc length, which GetPointAt answers with the last
    /// control point.
    /// </summary>
    Vector3 GetPointAtNormalized(float normalizedDistance)
    {
        return GetPointAt(normalizedDistance * GetArcLength());
    }

    public void SetGranularity(int theGranularity)
    {
        mGranularity = theGranularity;
        RegenerateSplines();
    }

    /// <summary>
    /// Sum of sample chords, which is never longer than the true curve length.
    /// </summary>
    public float GetArcLength()
    {
        return mArcLength;
    }
}
