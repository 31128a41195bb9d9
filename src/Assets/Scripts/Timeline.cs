/*
 * Shows an animated map screen: a background image, house and eye marks placed at fractions of the
 * way along a fixed 73-point curve, and a hero marker that either slides from one mark to another
 * or circles a mark. Static Initialize builds the curve and its normalized segment lengths.
 * ResetOnNewGame lays out the first marks. Run stores the action and loop flag before adding the
 * component, and the component's Awake appends or moves marks and sets the hero's start. Update
 * steps APPEAR, FLY (zoom), HERO_MOVE and NORMAL on real time, UpdateSizes maps curve coordinates
 * to pixels, OnGUI draws, and Stop hands the stored action to ScreenDarken.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Timeline : GUIBase
{
    // Enums

    private enum States
    {
        /// <summary>
        /// Phases run in this order. DISAPPEAR is set only by Stop and has no per-frame handler, so
        /// after it Update only refreshes sizes.
        /// </summary>
        APPEAR,
        FLY,
        HERO_MOVE,
        NORMAL,
        DISAPPEAR
    }

    /// <summary>
    /// Only decides which texture count bounds the random texture index in LinePoint.
    /// </summary>
    public enum LinePointTypes
    {
        HOUSE,
        EYE
    }

    // Constants

    private const float _originalBackgroundWidth = 1374.0f;
    private const float _originalBackgroundHeight = 900.0f;
    /// <summary>
    /// Half of the 1374×900 background; Initialize subtracts these so curve points are relative to
    /// the background centre.
    /// </summary>
    private static float _originalBackgroundCenterX = 687.0f;
    private static float _originalBackgroundCenterY = 450.0f;

    /// <summary>
    /// Offset from a house texture's top-left corner to its pivot on the curve, in unscaled texture
    /// pixels; with the 128-wide texture, x = 64 is the horizontal middle and y = 105 is near the
    /// bottom.
    /// </summary>
    private const float _originalHouseOffsetX = 64.0f;
    private const float _originalHouseOffsetY = 105.0f;
    /// <summary>
    /// Set by Initialize (128×128 for houses and hero, 128×64 for eyes), so these stay zero until
    /// it runs.
    /// </summary>
    private static Vector2 _originalHouseTextureSize;
    private const float _originalHouseScale = 0.50f;
    
    private const float _originalEyeOffsetX = 64.0f;
    private const float _originalEyeOffsetY = 32.0f;
    private static Vector2 _originalEyeTextureSize;
    private const float _originalEyeScale = 0.40f;

    private const float _originalHeroOffsetX = 64.0f;
    private const float _originalHeroOffsetY = 128.0f;
    private static Vector2 _originalHeroTextureSize;
    private const float _originalHeroScale = 0.30f;
    /// <summary>
    /// Distance in curve units by which the hero is pushed off the curve, against the normal.
    /// </summary>
    private const float _heroLineDist = 15.0f;

    private const int _houseTexturesCount = 8;
    private const int _eyeTexturesCount = 8;

    /// <summary>
    /// FLY zooms every coordinate and size from 1.0× up to this factor.
    /// </summary>
    private const float _flyScaleMax = 1.50f;

    /// <summary>
    /// Phase durations in real seconds, measured with Time.realtimeSinceStartup.
    /// </summary>
    private const float _appearTimeConst = 0.50f;
    private const float _flyTimeConst = 1.00f;
    private const float _normalTimeConst = 5.00f;

    /// <summary>
    /// Curve fraction; marks added after the threshold are kept at least twice this (0.05) apart.
    /// </summary>
    private const float _minDist = 0.025f;
    private const float _bukaPointBegin = 0.415f;
    /// <summary>
    /// Curve fraction at and after which Awake places marks once the visit count reaches
    /// Buka._bukaAppearsAfterVisitHomeCount.
    /// </summary>
    private const float _bukaPointEnd = 0.43f;
    /// <summary>
    /// 0.43 + 0.57 = 1.0, so a movement rate of 1 puts a new house at the very end of the curve.
    /// </summary>
    private static float _afterBukaSegmentLength = 0.57f;

    private const float _heroMoveTimeConst = 1.50f;
    /// <summary>
    /// In loop mode the hero circles for this long at _rotateSpeed: 120°/s × 3 s = 360°, one full
    /// turn of radius _rotateRadius scaled by _scaleY.
    /// </summary>
    private const float _heroRotateTimeConst = 3.00f;
    private const float _rotateSpeed = 120.00f;
    private const float _rotateRadius = 15.00f;

    // Static

    public static GameObject _scriptObject = null;

    // Instance variables

    private States _state = States.APPEAR;

    /// <summary>
    /// Curve vertices relative to the background centre, shared by every instance and filled once
    /// by Initialize.
    /// </summary>
    private static Vector2[] _points;
    /// <summary>
    /// Each segment's share of the total curve length; the entries sum to 1, so a curve position is
    /// a fraction from 0 to 1.
    /// </summary>
    private static float[] _segments;

    private Vector2 _backgroundPos;
    private Vector2 _backgroundTextureSize;

    /// <summary>
    /// Screen-space point the hero texture is rotated around and placed by.
    /// </summary>
    private Vector2 _heroPivot;
    private float _heroAngle;
    /// <summary>
    /// Hero position as a curve fraction; HERO_MOVE interpolates it from _heroDistBegin to
    /// _heroDistEnd.
    /// </summary>
    private float _heroDist;
    private float _heroDistBegin;
    private float _heroDistEnd;

    /// <summary>
    /// Centre of the loop-mode circle in curve coordinates, and the hero's current angle on it in
    /// degrees.
    /// </summary>
    private Vector2 _rotatePoint;
    private Vector2 _rotatePointScaled;
    private float _rotateAngle;

    private Vector2 _heroTextureSize;
    private Vector2 _heroPoint;
    private Vector2 _heroPointScaled;
    private Vector2 _heroPointBegin;
    private Vector2 _heroPointEnd;
    
    private Texture2D _backgroundTexture;
    private Texture2D _heroTexture;
    private Texture2D[] _houseTextures;
    private Texture2D[] _eyeTextures;

    private float _flyScale;
    private float _appearTime;
    private float _flyTime;
    private float _normalTime;
    /// <summary>
    /// Real time of the previous phase update; every phase handler takes its delta from it and then
    /// resets it.
    /// </summary>
    private float _prevRealtimeSinceStartup;

    private float _heroMoveTime;

    /// <summary>
    /// Stored by Run before the component is added; read by Awake, SwitchOnHeroMove and Stop.
    /// </summary>
    private static ScreenDarken.Actions _timelineAction;
    
    /// <summary>
    /// Set when NORMAL starts so a key still held from the previous screen cannot end the timeline
    /// at once.
    /// </summary>
    private bool _waitForButtonUp = false;

    /// <summary>
    /// Static so Run can set it before Awake of the new component reads it.
    /// </summary>
    private static bool _loop = false;
    private static float _loopOffsetCoef;

    /// <summary>
    /// One mark on the curve at fraction length. Being a struct, list entries are copied out,
    /// changed and written back everywhere below.
    /// </summary>
    public struct LinePoint
    {
        public float length;

        /// <summary>
        /// Extra rotation added to the normal-based angle; ResetOnNewGame and Awake use 0 or 180 to
        /// flip a house to the other side of the curve.
        /// </summary>
        public float angle;
        public float angleByNormal;
        public float pivotAngle;
        public Vector2 point;
        /// <summary>
        /// Screen-space draw corner and rotation pivot, filled by UpdateSizes each frame.
        /// </summary>
        public Vector2 scaledPoint;
        public Vector2 scaledPivot;

        /// <summary>
        /// Index into the texture arrays; the texture itself is looked up in Awake.
        /// </summary>
        public int textureNum;
        public Texture2D texture;
        public Vector2 scaledTextureSize;

        public LinePoint(float lengthNew, LinePointTypes type, float angleNew = 0, int textureNumNew = -1)
        {
            length = lengthNew;
            angle = angleNew;
            point = GetPointByLength(length);
            // GetAngleByLength returns doubled degrees, so halving gives the normal's direction;
            // +90 turns it to lie along the curve.
            angleByNormal = (GetAngleByLength(length) / 2.0f) + 90.0f;
            pivotAngle = angleByNormal + angle;
            
            // -1 asks for a random texture; Random.Range with ints excludes the upper bound,
            // giving 0 to 7.
            if (textureNumNew == -1)
            {
                switch (type)
                {
                    case LinePointTypes.HOUSE:
                        textureNum = UnityEngine.Random.Range(0, _houseTexturesCount);
                        break;
                    default:
                        textureNum = UnityEngine.Random.Range(0, _eyeTexturesCount);
                        break;
                }
            }
            else
            {
                textureNum = textureNumNew;
            }
            
            // A struct constructor must assign every field; these are filled later by UpdateSizes
            // and Awake.
            scaledPoint = scaledPivot = default(Vector2);
            texture = null;
            scaledTextureSize = new Vector2();
        }

        /// <summary>
        /// Call after changing length: refreshes the position and angles while keeping angle,
        /// textureNum and texture.
        /// </summary>
        public void Recalculate()
        {
            point = GetPointByLength(length);
            angleByNormal = (GetAngleByLength(length) / 2.0f) + 90.0f;
            pivotAngle = angleByNormal + angle;
        }
    };

    /// <summary>
    /// Static, so marks persist across timeline instances; created by ResetOnNewGame and extended
    /// or moved by Awake.
    /// </summary>
    public static List<LinePoint> _housePoints;
    public static List<LinePoint> _eyePoints;

    /// <summary>
    /// Index shared by both lists; static so each timeline starts from the mark where the previous
    /// one ended.
    /// </summary>
    public static int _heroHouseNumber;

    // Static methods

    public static void Initialize()
    {
        // Must run before ResetOnNewGame, since LinePoint reads _points and _segments.
        _points = new Vector2[73];
        
        _points[0] = new Vector2(841.4045f, 644.6335f);
        _points[1] = new Vector2(817.3638f, 647.7158f);
        _points[2] = new Vector2(793.4087f, 650.2672f);
        _points[3] = new Vector2(769.5836f, 652.5012f);
        _points[4] = new Vector2(745.7549f, 653.7771f);
        _points[5] = new Vector2(721.6549f, 653.4471f);
        _points[6] = new Vector2(697.7296f, 651.7449f);
        _points[7] = new Vector2(674.2311f, 648.7327f);
        _points[8] = new Vector2(651.4741f, 644.2759f);
        _points[9] = new Vector2(629.999f, 638.312f);
        _points[10] = new Vector2(609.3811f, 630.6865f);
        _points[11] = new Vector2(589.5708f, 621.3152f);
        _points[12] = new Vector2(569.9832f, 609.9255f);
        _points[13] = new Vector2(549.3906f, 596.0806f);
        _points[14] = new Vector2(529.6717f, 580.1887f);
        _points[15] = new Vector2(511.9098f, 562.6066f);
        _points[16] = new Vector2(497.2627f, 543.0519f);
        _points[17] = new Vector2(487.7201f, 520.9733f);
        _points[18] = new Vector2(481.869f, 497.533f);
        _points[19] = new Vector2(478.9583f, 473.5103f);
        _points[20] = new Vector2(478.9911f, 449.5018f);
        _points[21] = new Vector2(481.6848f, 426.3955f);
        _points[22] = new Vector2(487.1447f, 404.0971f);
        _points[23] = new Vector2(495.3811f, 382.708f);
        _points[24] = new Vector2(506.3983f, 362.5294f);
        _points[25] = new Vector2(520.2932f, 343.7668f);
        _points[26] = new Vector2(536.7974f, 326.8086f);
        _points[27] = new Vector2(555.5657f, 311.913f);
        _points[28] = new Vector2(576.9262f, 299.6754f);
        _points[29] = new Vector2(601.6213f, 290.9893f);
        _points[30] = new Vector2(628.0636f, 285.2181f);
        _points[31] = new Vector2(655.2538f, 282.032f);
        _points[32] = new Vector2(682.17f, 281.4039f);
        _points[33] = new Vector2(707.1906f, 283.1512f);
        _points[34] = new Vector2(731.1148f, 287.4107f);
        _points[35] = new Vector2(754.2425f, 294.1655f);
        _points[36] = new Vector2(776.4509f, 303.6952f);
        _points[37] = new Vector2(797.9056f, 316.5823f);
        _points[38] = new Vector2(818.0414f, 331.9018f);
        _points[39] = new Vector2(836.3771f, 349.0242f);
        _points[40] = new Vector2(852.8257f, 367.6454f);
        _points[41] = new Vector2(867.413f, 387.3286f);
        _points[42] = new Vector2(879.3194f, 407.8427f);
        _points[43] = new Vector2(887.8999f, 428.7393f);
        _points[44] = new Vector2(892.6576f, 450.2325f);
        _points[45] = new Vector2(892.9955f, 473.0847f);
        _points[46] = new Vector2(888.5687f, 495.2031f);
        _points[47] = new Vector2(878.3569f, 514.915f);
        _points[48] = new Vector2(863.7886f, 531.7234f);
        _points[49] = new Vector2(845.7028f, 544.3179f);
        _points[50] = new Vector2(824.8475f, 553.4664f);
        _points[51] = new Vector2(802.1151f, 559.355f);
        _points[52] = new Vector2(777.9126f, 562.4194f);
        _points[53] = new Vector2(752.2603f, 563.8026f);
        _points[54] = new Vector2(727.2102f, 561.5691f);
        _points[55] = new Vector2(705.1215f, 552.9938f);
        _points[56] = new Vector2(685.0934f, 541.59f);
        _points[57] = new Vector2(666.8446f, 530.5146f);
        _points[58] = new Vector2(650.8749f, 518.1111f);
        _points[59] = new Vector2(637.3411f, 503.9264f);
        _points[60] = new Vector2(626.9901f, 487.5063f);
        _points[61] = new Vector2(620.3049f, 466.9954f);
        _points[62] = new Vector2(618.2342f, 446.1443f);
        _points[63] = new Vector2(622.0381f, 427.8484f);
        _points[64] = new Vector2(631.2654f, 412.8177f);
        _points[65] = new Vector2(647.1681f, 403.2943f);
        _points[66] = new Vector2(665.897f, 397.5757f);
        _points[67] = new Vector2(684.0217f, 394.789f);
        _points[68] = new Vector2(701.5377f, 394.6872f);
        _points[69] = new Vector2(716.9467f, 396.6629f);
        _points[70] = new Vector2(731.2991f, 400.9232f);
        _points[71] = new Vector2(745.2153f, 407.4731f);
        _points[72] = new Vector2(758.4885f, 416.3109f);
        
        // Shifts the curve to be relative to the background centre, so UpdateSizes can place it
        // around the screen centre.
        for (int i = 0; i < _points.Length; i++)
        {
            _points[i].x -= _originalBackgroundCenterX;
            _points[i].y -= _originalBackgroundCenterY;
        }

        // Segment 0, for example, is √(24.04² + 3.08²) ≈ 24.24 units long before it is divided by
        // the total.
        float distance = 0.0f;
        _segments = new float[_points.Length - 1];
        for (int i = 0; i < _segments.Length; i++)
        {
            _segments[i] = Mathf.Sqrt((_points[i].x - _points[i + 1].x) * (_points[i].x - _points[i + 1].x) +
                                      (_points[i].y - _points[i + 1].y) * (_points[i].y - _points[i + 1].y));
            distance += _segments[i];
        }
        for (int i = 0; i < _segments.Length; i++)
        {
            _segments[i] /= distance;
        }

        // All three sizes derive from _originalHeroOffsetY (128).
        _originalHouseTextureSize = new Vector2(_originalHeroOffsetY, _originalHeroOffsetY);
        _originalEyeTextureSize = new Vector2(_originalHeroOffsetY, 0.5f * _originalHeroOffsetY);
        _originalHeroTextureSize = new Vector2(_originalHeroOffsetY, _originalHeroOffsetY);
    }

    public static void ResetOnNewGame()
    {
        // With N = Buka._bukaAppearsAfterVisitHomeCount, houses go at odd multiples of this step
        // and eyes at even ones. For N = 3 the step is 0.40 / 5 = 0.08, houses sit at 0.08, 0.24,
        // 0.40 and eyes at 0.16, 0.32. N = 1 gives one house at 0.40 and no eyes.
        float length = _originalEyeScale / (Buka._bukaAppearsAfterVisitHomeCount * 2.0f - 1.0f);
        
        _housePoints = new List<LinePoint>();
        _eyePoints = new List<LinePoint>();
        
        for (int i = 0; i < Buka._bukaAppearsAfterVisitHomeCount * 2; i += 2)
        {
            // i steps by 2, so num is the loop's 0-based house index.
            int num = Mathf.RoundToInt(i / 2.0f);
            float angle;
            // The last house before the threshold always keeps angle 0; the others are flipped at
            // random.
            if (num == Buka._bukaAppearsAfterVisitHomeCount - 1 || UnityEngine.Random.value >= 0.5f)
            {
                angle = 0;
            }
            else
            {
                angle = 180.00f;
            }

            _housePoints.Add(new LinePoint(length * (i + 1), LinePointTypes.HOUSE, angle, -1));
            // Only between houses, so there is one eye fewer than houses.
            if (num < Buka._bukaAppearsAfterVisitHomeCount - 1)
                _eyePoints.Add(new LinePoint(length * (i + 2), LinePointTypes.EYE, 0, -1));
        }

        // The hero starts at the first mark of a new game.
        _heroHouseNumber = 0;
    }

    /// <summary>
    /// Walks the cumulative segment fractions until one reaches length, then interpolates inside
    /// that segment.
    /// </summary>
    private static Vector2 GetPointByLength(float length)
    {
        // Exact ends return vertices directly without the walk.
        if (length == 0)
            return _points[0];
        else if (length == 1.0f)
            return _points[_points.Length - 1];

        float sum = 0.0f;
        for (int i = 0; i < _segments.Length; i++)
        {
            sum += _segments[i];

            if (sum >= length)
            {
                Vector2 beginPoint = _points[i];
                Vector2 endPoint = _points[i + 1];
                // Fraction of the way through segment i: if segment 0 is 0.02 and length is 0.01,
                // sum = 0.02 and coef = 1 − 0.01/0.02 = 0.5, the midpoint of points 0 and 1.
                float coef = 1.0f - (sum - length) / _segments[i];
                Vector2 result = beginPoint + (endPoint - beginPoint) * coef;

                return result;
            }
        }

        // Reached when float rounding leaves the summed fractions just under length.
        return _points[_points.Length - 1];
    }

    /// <summary>
    /// Radians / π × 360 is twice the angle in degrees; every caller here halves the result.
    /// </summary>
    private static float GetAngleByLength(float length)
    {
        Vector2 normal = GetNormalByLength(length);
        return Mathf.Atan2(normal.y, normal.x) / Mathf.PI * 360;
    }

    /// <summary>
    /// Blends across segment i from the normal of the previous segment to the normal of segment i,
    /// so the direction turns smoothly at vertices; the blend is not renormalized.
    /// </summary>
    private static Vector2 GetNormalByLength(float length)
    {
        // Inside the first segment there is no previous segment to blend from.
        if (length < _segments[0])
        {
            return CalcNormal(_points[0], _points[1]);
        }
        else if (length == 1.0f)
        {
            return CalcNormal(_points[_points.Length - 2], _points[_points.Length - 1]);
        }

        float sum = 0.0f;
        for (int i = 0; i < _segments.Length; i++)
        {
            sum += _segments[i];

            if (sum >= length)
            {
                // Indices are clamped to the array; with i = 0, first and second are the same
                // point.
                Vector2 firstPoint = _points[i - 1 < 0 ? 0 : i - 1];
                Vector2 secondPoint = _points[i > _points.Length - 1 ? _points.Length - 1 : i];
                Vector2 thirdPoint = _points[i + 1 > _points.Length - 1 ? _points.Length - 1 : i + 1];
                Vector2 beginNormal = CalcNormal(firstPoint, secondPoint);
                Vector2 endNormal = CalcNormal(secondPoint, thirdPoint);
                float coef = 1.0f - (sum - length) / _segments[i];
                Vector2 result = beginNormal + (endNormal - beginNormal) * coef;

                return result;
            }
        }

        return CalcNormal(_points[_points.Length - 2], _points[_points.Length - 1]);
    }

    /// <summary>
    /// Rotates the direction (dx, dy) to (dy, −dx) and scales it to unit length; Unity's Normalize
    /// yields a zero vector for coincident points.
    /// </summary>
    private static Vector2 CalcNormal(Vector2 p1, Vector2 p2)
    {
        Vector2 normal = new Vector2(p2.y - p1.y, p1.x - p2.x);
        normal.Normalize();
        return normal;
    }

    // Mono methods

    void Awake()
    {
        // Each new component restarts at APPEAR with no zoom.
        _state = States.APPEAR;
        _appearTime = _appearTimeConst;
        _flyScale = 1.0f;
        
        _backgroundTexture = Resources.Load("Map/headmap_back") as Texture2D;
        _heroTexture = Resources.Load("Map/headmap_hero") as Texture2D;
        _houseTextures = new Texture2D[_houseTexturesCount];
        _eyeTextures = new Texture2D[_eyeTexturesCount];
        
        for (int i = 0; i < _houseTexturesCount; i++)
        {
            // Texture names are numbered 1 to 8, formatted with the game's culture.
            _houseTextures[i] = Resources.Load("Map/headmap_house" + (i + 1).ToString(World._culture)) as Texture2D;
        }

        for (int i = 0; i < _eyeTexturesCount; i++)
        {
            _eyeTextures[i] = Resources.Load("Map/headmap_dream" + (i + 1).ToString(World._culture)) as Texture2D;
        }

        // Loop mode shows existing marks only; marks are added or moved only in a plain run.
        if (!_loop)
        {
            // The first visit reaching the threshold adds a house at 0.43 + 0.05 = 0.48 and an eye
            // at 0.455.
            if (House._visitHomeCount == Buka._bukaAppearsAfterVisitHomeCount && _timelineAction == ScreenDarken.Actions.GO_TO_HOUSE)
            {
                _housePoints.Add(new LinePoint(_bukaPointEnd + _minDist * 2.0f, LinePointTypes.HOUSE, 0, -1));
                _eyePoints.Add(new LinePoint(_bukaPointEnd + _minDist, LinePointTypes.EYE, 0, -1));
            }
            else if (House._visitHomeCount > Buka._bukaAppearsAfterVisitHomeCount)
            {
                // Later visits place the newest house by the movement rate, e.g. rate 0.1 gives
                // 0.43 + 0.1 × 0.57 = 0.487.
                float length = _bukaPointEnd + Buka._bukaMovementRate * _afterBukaSegmentLength;

                if (_timelineAction == ScreenDarken.Actions.GO_TO_HOUSE)
                {
                    // Keeps 0.05 from the previous house: with the last house at 0.48, 0.487 is
                    // pushed to 0.53.
                    if (length - _housePoints[_housePoints.Count - 1].length < _minDist * 2.0f)
                        length = _housePoints[_housePoints.Count - 1].length + _minDist * 2.0f;

                    float angle;
                    if (UnityEngine.Random.value >= 0.5f)
                    {
                        angle = 0;
                    }
                    else
                    {
                        angle = 180.00f;
                    }

                    _housePoints.Add(new LinePoint(length, LinePointTypes.HOUSE, angle, -1));
                    // The new eye sits midway between the two newest houses.
                    _eyePoints.Add(new LinePoint((_housePoints[_housePoints.Count - 1].length + _housePoints[_housePoints.Count - 2].length) / 2.0f, LinePointTypes.EYE, 0, -1));
                }
                else if (_timelineAction == ScreenDarken.Actions.NEXT_LEVEL)
                {
                    // NEXT_LEVEL moves the newest house rather than adding one, still 0.05 past
                    // the house before it; needs at least two houses.
                    if (length - _housePoints[_housePoints.Count - 2].length < _minDist * 2.0f)
                        length = _housePoints[_housePoints.Count - 2].length + _minDist * 2.0f;

                    // Copy, change and write back, because the list holds structs.
                    LinePoint housePoint = _housePoints[_housePoints.Count - 1];
                    housePoint.length = length;
                    housePoint.Recalculate();
                    _housePoints[_housePoints.Count - 1] = housePoint;

                    LinePoint eyePoint = _eyePoints[_eyePoints.Count - 1];
                    // Keeps the newest eye midway between the moved house and the one before it.
                    eyePoint.length = (_housePoints[_housePoints.Count - 1].length +
                                                                  _housePoints[_housePoints.Count - 2].length) / 2.0f;
                    eyePoint.Recalculate();
                    _eyePoints[_eyePoints.Count - 1] = eyePoint;
                }
            }    
        }

        // The hero starts at the mark of the other kind than the one SwitchOnHeroMove will target,
        // using the index left by the previous timeline.
        if (!_loop)
        {
            if (House._nextLevel == 1)
            {
                _heroDist = _heroDistBegin = _eyePoints[_heroHouseNumber].length;
            }
            else
            {
                _heroDist = _heroDistBegin = _housePoints[_heroHouseNumber].length;
            }
        }
        else
        {
            // In loop mode the start kind is swapped, so start and target are the same kind of
            // mark.
            if (House._nextLevel == 1)
            {
                _heroDist = _heroDistBegin = _housePoints[_heroHouseNumber].length;
            }
            else
            {
                _heroDist = _heroDistBegin = _eyePoints[_heroHouseNumber].length;
            }

            _rotatePoint = GetPointByLength(_heroDistBegin);
            // Halved doubled degrees give the normal's direction; −180 starts the circle on the
            // minus-normal side, where a plain run offsets the hero.
            _rotateAngle = GetAngleByLength(_heroDist) / 2.0f - 180.00f;
        }

        // Texture references are not kept across instances, so each Awake looks them up again from
        // textureNum.
        for (int i = 0; i < _housePoints.Count; i++)
        {
            LinePoint tmpPoint = _housePoints[i];
            tmpPoint.texture = _houseTextures[tmpPoint.textureNum];
            _housePoints[i] = tmpPoint;
        }

        for (int i = 0; i < _eyePoints.Count; i++)
        {
            LinePoint tmpPoint = _eyePoints[i];
            tmpPoint.texture = _eyeTextures[tmpPoint.textureNum];
            _eyePoints[i] = tmpPoint;
        }
        
        UpdateScale();
    }

    /// <summary>
    /// Baseline for real-time deltas; the first APPEAR frame measures from here.
    /// </summary>
    void Start()
    {
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;
    }

	/// <summary>
	/// Separate ifs rather than else-if, so a phase switched to in this frame also runs its handler
	/// in the same frame.
	/// </summary>
	void Update ()
	{
	    if (_state == States.APPEAR)
	        UpdateAppear();
	    if (_state == States.FLY)
	        UpdateFly();
	    if (_state == States.HERO_MOVE)
	        UpdateHeroMove();
	    if (_state == States.NORMAL)
	        UpdateNormal();

	    UpdateScale();
	}

    protected override void UpdateSizes()
    {
        // Folds the current zoom into the base-class scale, so every size below grows during FLY.
        _scaleY *= _flyScale;
        // Maps curve units to pixels: at 1080 px height and zoom 1.5, 1080 / 900 × 1.5 = 1.8.
        float coef = Screen.height / _originalBackgroundHeight * _flyScale;

        _backgroundTextureSize.x = _scaleY * _originalBackgroundWidth;
        _backgroundTextureSize.y = _scaleY * _originalBackgroundHeight;
        // Centres the background on the screen, matching the centred curve coordinates.
        _backgroundPos.x = _screenCenterX - _backgroundTextureSize.x / 2.0f;
        _backgroundPos.y = _screenCenterY - _backgroundTextureSize.y / 2.0f;

        // At _scaleY = 1 a house is 128 × 0.5 = 64 px square, with its pivot 32 px right and 52.5
        // px down from its corner.
        float houseCoef = _originalHouseScale * _scaleY;
        float houseTextureOffsetX = _originalHouseOffsetX * houseCoef;
        float houseTextureOffsetY = _originalHouseOffsetY * houseCoef;

        for (int i = 0; i < _housePoints.Count; i++)
        {
            LinePoint tmpLinePoint = _housePoints[i];
            // Pivot is the mark's curve point in pixels; the draw corner is shifted back by the
            // scaled offset so the pivot lands on the curve.
            tmpLinePoint.scaledPivot = new Vector2(_housePoints[i].point.x * coef + _screenCenterX, _housePoints[i].point.y * coef + _screenCenterY);
            tmpLinePoint.scaledPoint = new Vector2(tmpLinePoint.scaledPivot.x - houseTextureOffsetX, tmpLinePoint.scaledPivot.y - houseTextureOffsetY);
            // Both sides use x; the house size is square.
            tmpLinePoint.scaledTextureSize = new Vector2(_originalHouseTextureSize.x * houseCoef, _originalHouseTextureSize.x * houseCoef);
            _housePoints[i] = tmpLinePoint;
        }

        // Eyes scale by 0.40, so at _scaleY = 1 an eye is 51.2 × 25.6 px with its pivot at its
        // centre.
        float eyeCoef = _originalEyeScale * _scaleY;
        float eyeTextureOffsetX = _originalEyeOffsetX * eyeCoef;
        float eyeTextureOffsetY = _originalEyeOffsetY * eyeCoef;

        for (int i = 0; i < _eyePoints.Count; i++)
        {
            LinePoint tmpLinePoint = _eyePoints[i];
            tmpLinePoint.scaledPivot = new Vector2(_eyePoints[i].point.x * coef + _screenCenterX, _eyePoints[i].point.y * coef + _screenCenterY);
            tmpLinePoint.scaledPoint = new Vector2(tmpLinePoint.scaledPivot.x - eyeTextureOffsetX, tmpLinePoint.scaledPivot.y - eyeTextureOffsetY);
            tmpLinePoint.scaledTextureSize = new Vector2(_originalEyeTextureSize.x * eyeCoef, _originalEyeTextureSize.y * eyeCoef);
            _eyePoints[i] = tmpLinePoint;
        }

        // The hero's offset (64, 128) puts its pivot at the bottom centre of the texture.
        float heroCoef = _originalHeroScale * _scaleY;
        float heroTextureOffsetX = _originalHeroOffsetX * heroCoef;
        float heroTextureOffsetY = _originalHeroOffsetY * heroCoef;
        _heroTextureSize.x = _originalHeroTextureSize.x * heroCoef;
        _heroTextureSize.y = _originalHeroTextureSize.x * heroCoef;
        
        if (!_loop)
        {
            // Plain run: the hero faces along the curve and stands 15 curve units off it, opposite
            // the normal.
            _heroAngle = GetAngleByLength(_heroDist) / 2.0f - 90.00f;
            _heroPoint = GetPointByLength(_heroDist) - GetNormalByLength(_heroDist) * _heroLineDist;
            _heroPivot = new Vector2(_heroPoint.x * coef + _screenCenterX, _heroPoint.y * coef + _screenCenterY);
        }
        else
        {
            // Loop: the hero sits on a circle around _rotatePoint and faces 90° from its radius,
            // along the circle.
            _heroAngle = _rotateAngle + 90f;
            _rotatePointScaled = new Vector2(_rotatePoint.x * coef + _screenCenterX, _rotatePoint.y * coef + _screenCenterY);
            _heroPivot.x = _rotatePointScaled.x + _rotateRadius * _scaleY * Mathf.Cos(_rotateAngle * Mathf.Deg2Rad);
            _heroPivot.y = _rotatePointScaled.y + _rotateRadius * _scaleY * Mathf.Sin(_rotateAngle * Mathf.Deg2Rad);
        }

        _heroPointScaled = new Vector2(_heroPivot.x - heroTextureOffsetX, _heroPivot.y - heroTextureOffsetY);
    }

    /// <summary>
    /// Counts down the APPEAR delay, then switches on the next frame after it runs out.
    /// </summary>
    private void UpdateAppear()
    {
        if (_appearTime > 0)
        {
            float deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
            _prevRealtimeSinceStartup = Time.realtimeSinceStartup;

            _appearTime -= deltaTime;
        }
        else
        {
            // The previous time is not refreshed in this frame, so UpdateFly's first delta spans
            // the time since the last APPEAR update.
            SwitchOnFly();
        }
    }

    private void SwitchOnFly()
    {
        _state = States.FLY;
        _flyTime = 0;
    }

    /// <summary>
    /// Zoom grows linearly with time: at 0.4 s the scale is 1 + 0.5 × 0.4 = 1.2; at 1 s it is
    /// clamped to 1.5 and HERO_MOVE begins.
    /// </summary>
    private void UpdateFly()
    {
        float deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;

        _flyTime += deltaTime;
        float process = _flyTime / _flyTimeConst;
        if (process >= 1.0f)
        {
            _flyScale = _flyScaleMax;
            SwitchOnHeroMove();
        }
        else
        {
            _flyScale = 1.0f + (_flyScaleMax - 1.0f) * process;
        }
    }

    /// <summary>
    /// Picks the target mark from the action and the visit count; other actions leave
    /// _heroHouseNumber as it was.
    /// </summary>
    private void SwitchOnHeroMove()
    {
        _state = States.HERO_MOVE;
        
        _heroMoveTime = 0;

        if (_timelineAction == ScreenDarken.Actions.GO_TO_HOUSE ||
            _timelineAction == ScreenDarken.Actions.RESTART_LEVEL)
        {
            _heroHouseNumber = House._visitHomeCount - 1;
        }
        else if (_timelineAction == ScreenDarken.Actions.NEXT_LEVEL)
        {
            _heroHouseNumber = House._visitHomeCount;
        }

        // Target kind is the other kind from the plain-run start, so a plain run moves between a
        // house and an eye.
        if (House._nextLevel == 1)
        {
            _heroDistEnd = _housePoints[_heroHouseNumber].length;
        }
        else
        {
            _heroDistEnd = _eyePoints[_heroHouseNumber].length;
        }
        
        // In loop mode the circle's centre moves to the target mark when the hero starts circling.
        if (_loop)
        {
            _rotatePoint = GetPointByLength(_heroDistEnd);
        }
    }

    private void UpdateHeroMove()
    {
        float deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;
        
        _heroMoveTime += deltaTime;

        // Loop mode turns the hero clockwise in angle at 120°/s for 3 s, one full circle, then
        // enters NORMAL.
        if (_loop)
        {
            if (_heroMoveTime < _heroRotateTimeConst)
            {
                _rotateAngle -= _rotateSpeed * deltaTime;
            }
            else
            {
                SwitchOnNormal();
            }
        }
        else
        {
            // Plain run moves linearly along the curve: from 0.16 to 0.24, after 0.75 s of 1.5 s
            // the hero is at 0.20.
            float process = _heroMoveTime / _heroMoveTimeConst;
            if (process >= 1.0f)
            {
                _heroDist = _heroDistEnd;
                SwitchOnNormal();
            }
            else
            {
                _heroDist = _heroDistBegin + (_heroDistEnd - _heroDistBegin) * process;
            }
        }
    }

    private void SwitchOnNormal()
    {
        _state = States.NORMAL;
        // Forces a release of all keys before a key press may end the timeline.
        _waitForButtonUp = true;
        _normalTime = _normalTimeConst;
    }

    /// <summary>
    /// Ends the timeline after 5 real seconds or, once all keys are released, on any key press.
    /// </summary>
    private void UpdateNormal()
    {
        float deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;

        // In developer mode there is no timeout; only a key press ends the timeline.
        if (!World._developer)
        {
            if (_normalTime > 0)
            {
                _normalTime -= deltaTime;
            }
            else
            {
                Stop();
            }
        }

        // Re-checks the state because Stop above may have run this frame; also ignores keys while
        // the console runs or another world state is active.
        if (_state == States.NORMAL && !World._console._consoleRunning && World._state == World.States.TIMELINE)
        {
            if (_waitForButtonUp)
            {
                if (!Input.anyKey)
                {
                    _waitForButtonUp = false;
                }
            }
            else
            {
                if (Input.anyKeyDown)
                {
                    Stop();
                }
            }
        }
    }

    /// <summary>
    /// Draws background, then houses, then eyes, and the hero last so it is on top.
    /// </summary>
    void OnGUI()
    {
        GUI.DrawTexture(new Rect(_backgroundPos.x, _backgroundPos.y, _backgroundTextureSize.x, _backgroundTextureSize.y), _backgroundTexture);

        for (int i = 0; i < _housePoints.Count; i++)
        {
            // Rotates the GUI matrix around the mark's pivot, draws, then rotates back by the
            // negative angle so the next draw is unrotated.
            GUIUtility.RotateAroundPivot(_housePoints[i].pivotAngle, _housePoints[i].scaledPivot);
            GUI.DrawTexture(new Rect(_housePoints[i].scaledPoint.x, _housePoints[i].scaledPoint.y, _housePoints[i].scaledTextureSize.x, _housePoints[i].scaledTextureSize.y), _housePoints[i].texture);
            GUIUtility.RotateAroundPivot(-_housePoints[i].pivotAngle, _housePoints[i].scaledPivot);
        }

        for (int i = 0; i < _eyePoints.Count; i++)
        {
            GUIUtility.RotateAroundPivot(_eyePoints[i].pivotAngle, _eyePoints[i].scaledPivot);
            GUI.DrawTexture(new Rect(_eyePoints[i].scaledPoint.x, _eyePoints[i].scaledPoint.y, _eyePoints[i].scaledTextureSize.x, _eyePoints[i].scaledTextureSize.y), _eyePoints[i].texture);
            GUIUtility.RotateAroundPivot(-_eyePoints[i].pivotAngle, _eyePoints[i].scaledPivot);
        }

        GUIUtility.RotateAroundPivot(_heroAngle, _heroPivot);
        GUI.DrawTexture(new Rect(_heroPointScaled.x, _heroPointScaled.y, _heroTextureSize.x, _heroTextureSize.y), _heroTexture);
        GUIUtility.RotateAroundPivot(-_heroAngle, _heroPivot);
    }

    // Methods

    public static void Run(ScreenDarken.Actions action)
    {
        // Sets the action and loop flag before adding the component, because Unity runs Awake
        // inside AddComponent and Awake reads both.
        World._console.AddLog("Show TIMELINE.", false);

        World._state = World.States.TIMELINE;
        _timelineAction = action;
        
        // Loop mode is for restarting a level, or going home when the previous level was not 1;
        // only a restart destroys with the true flag.
        _loop = false;
        bool totalDestroy;
        if (_timelineAction == ScreenDarken.Actions.RESTART_LEVEL)
        {
            _loop = true;
            totalDestroy = true;
        }
        else 
        {
            totalDestroy = false;
            if (_timelineAction == ScreenDarken.Actions.GO_TO_HOUSE && House._prevLevel != 1)
            {
                _loop = true;
            }
        }

        World.DestroyGameObjects(totalDestroy);
        
        World._gameCamera.SwitchOnBlackBg(false);
        // Creates the object that hosts this component; the reference is kept in _scriptObject.
        _scriptObject = new GameObject("Timeline");
        _scriptObject.AddComponent<Timeline>();
        Sounds.PlayContinuousSound(Sounds._mainBgSource, Sounds._commonAudio["timeline"], false, true, -1, true);
    }

    private void Stop()
    {
        // Called from UpdateNormal on timeout or key press.
        World._console.AddLog("Hide TIMELINE.", false);
        
        // DISAPPEAR stops all phase handlers so this call is not repeated before ScreenDarken
        // takes over with the stored action.
        _state = States.DISAPPEAR;
        ScreenDarken.Run(_timelineAction);
    }
}
