/*
 * Builds and runs a side-scrolling forest of six wrapping depth levels. Each level has a grass
 * layer and a tree layer, and each layer is two prefab copies that leapfrog around the hero.
 * SwitchOnForest creates the layers, prototypes and spawn points. Update then recycles layer
 * copies, interpolates a level change begun by ChangeLevel, keeps one house and one girl per
 * visible level at the point nearest the hero, spawns or drops poltergeists, and redraws points
 * when the hero leaves a generation window. All state is static: Initialize must run before
 * SwitchOnForest, and SwitchOnForest before Update or ChangeLevel. Credits mode adds tree layers
 * that show names from a texture atlas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Forest
{
    /// <summary>
    /// Per-level offsets added to the final position of the level's first layer. Personages sit
    /// personageY above it and 0.2 further in z; houses sit 2 below it at the same z.
    /// </summary>
    private struct ForestPos
    {
        public float personageY;
        public float personageZ;
        public float houseY;
        public float houseZ;
        public ForestPos(float newPersonageY)
        {
            personageY = newPersonageY;
            personageZ = 0.2f;
            houseY = -2;
            houseZ = 0;
        }
    }

    /// <summary>
    /// One parallax layer: two instances of the same prefab placed width apart, plus the data
    /// Update uses to leapfrog them and to interpolate height and depth during a level change.
    /// Being a struct, every edited copy must be stored back into its list, as Update and
    /// ChangeLevel do.
    /// </summary>
    private struct ForestLayer
    {
        /// <summary>
        /// x1 and x2 bound the strip the two copies cover. With width 44 the copies stand at 0 and
        /// 44 and the strip runs from -22 to 66. Both bounds shift by a whole width each time a
        /// copy is moved.
        /// </summary>
        public float x1;
        public float x2;
        public float width;
        /// <summary>
        /// Depth used only when projecting x1 and x2 to the screen in Update, so the recycling test
        /// can use a different z than the copies themselves.
        /// </summary>
        public float distFromCamera;
        public float deltaDistFromCamera;
        public Transform transform1;
        public Transform transform2;
        /// <summary>
        /// The copy that moves next. It starts as the right-hand copy, in line with
        /// prevHeroDirOnMove starting at +1.
        /// </summary>
        public Transform transformToMove;
        /// <summary>
        /// Set once a copy has been moved. It is cleared only after the strip edge is more than
        /// half a screen away again, so one approach to an edge moves at most one copy.
        /// </summary>
        public bool objectMoved;
        public int prevHeroDirOnMove;
        /// <summary>
        /// Both are null for the background layer, which is built without a start visibility;
        /// ChangeLevel fades only the layers of levels 1 to 6.
        /// </summary>
        public Visibility visibility1;
        public Visibility visibility2;
        public float beginZ;
        public float endZ;
        public float minZ;
        /// <summary>
        /// Height change per level step; ChangeLevel applies it together with a fixed depth step of
        /// _levelsDeltaZ.
        /// </summary>
        public float deltaY;
        public float beginY;
        public float endY;
        // beginZ, endZ, beginY, endY помогают производить мягкий переход при смене уровня

        public ForestLayer(float newWidth, float newY, float newZ, float newMinZ, float newDeltaDistFromCamera, String name, Transform parentTransform, float newDeltaY = 0, float startVisibility = -1, int creditsLevel = -1)
        {
            // The strip bounds follow from the first copy standing at x 0 and the second at x
            // width, with half a width of strip beyond each copy's position at the outer ends.
            width = newWidth;
            x1 = -width / 2;
            x2 = width + width / 2;
            minZ = newMinZ;
            deltaDistFromCamera = newDeltaDistFromCamera;
            // Tree layers get 0.5 here, or 1.6 for those given the extra 1.1; the background gets
            // 37.
            distFromCamera = minZ + deltaDistFromCamera;
            GameObject layer1 = UnityEngine.Object.Instantiate(Resources.Load("Forest/forest_" + name), new Vector3(0, newY, newZ), World._modelRotation) as GameObject;
            GameObject layer2 = UnityEngine.Object.Instantiate(Resources.Load("Forest/forest_" + name), new Vector3(width, newY, newZ), World._modelRotation) as GameObject;
            objectMoved = false;
            prevHeroDirOnMove = +1;
            transform1 = layer1.transform;
            // The second copy is the first one to move. A first move to the right swaps to
            // transform1, the copy left behind. A first move to the left keeps transform2, the
            // right-hand copy, and sends it to the left end.
            transform2 = transformToMove = layer2.transform;
            transform1.parent = transform2.parent = parentTransform;
            deltaY = newDeltaY;
            // Begin and end values start at the first copy's position; ChangeLevel overwrites them
            // before every transition.
            beginY = endY = transform1.position.y;
            beginZ = endZ = transform1.position.z;
            // -1 marks a layer without fading. Any other value gives both copies a Visibility
            // component, shadows off, an unlit transparent shader and that alpha at once.
            if (startVisibility != -1)
            {
                visibility1 = layer1.AddComponent<Visibility>();
                visibility2 = layer2.AddComponent<Visibility>();
                visibility1._renderer = layer1.renderer;
                visibility2._renderer = layer2.renderer;
                visibility1._renderer.receiveShadows = visibility1._renderer.castShadows =
                    visibility2._renderer.receiveShadows = visibility2._renderer.castShadows = false;
                visibility2._defaultShader = visibility1._defaultShader = Shader.Find("Unlit/Transparent");
                visibility1.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, startVisibility);
                visibility2.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, startVisibility);
            }
            else
                visibility2 = visibility1 = null;
        }
    }

    /// <summary>
    /// Selects the half-width a ForestPoint is built with and, for poltergeists, makes its object
    /// pick a random prototype.
    /// </summary>
    private enum ObjectTypes
    {
        HOUSE, GIRL, POLTERGEIST
    }

    /// <summary>
    /// A spawn position along x with the segment it occupies, [posX - halfWidth, posX + halfWidth],
    /// plus the object placed there, if any. The segment is used for spacing and for the hero's
    /// near-a-house tests.
    /// </summary>
    private struct ForestPoint
    {
        public ForestObject fObject;
        public float posX;
        public Vector2 segment;

        public ForestPoint(ObjectTypes objectType, float newPosX)
        {
            posX = newPosX;
            fObject = new ForestObject(objectType);
            float halfWidth = 0;
            // House points get 3.5 on each side, girls 0.5, and poltergeists the half-width of the
            // prototype chosen in the ForestObject constructor. A house at 10 thus occupies 6.5 to
            // 13.5.
            if (objectType == ObjectTypes.HOUSE)
                halfWidth = _houseHalfWidth;
            else if (objectType == ObjectTypes.GIRL)
                halfWidth = _girlHalfWidth;
            else if (objectType == ObjectTypes.POLTERGEIST)
                halfWidth = _poltergeistObjects[fObject.type].halfWidth;
            segment = new Vector2(posX - halfWidth, posX + halfWidth);
        }

        /// <summary>
        /// A bare point with no object. It marks the hero's own position in the Define methods and
        /// is the fallback result of GetNearestForestPoint.
        /// </summary>
        public ForestPoint(float newPosX, float halfWidth)
        {
            fObject = new ForestObject();
            posX = newPosX;
            segment = new Vector2(posX - halfWidth, posX + halfWidth);
        }

        /// <summary>
        /// Creates the poltergeist object for this point once. It is placed at the level's final
        /// first-layer height and depth plus the personage offsets, and a ForestBehaviour is
        /// registered for it. ForestPoint is a struct, so the caller must store the modified copy
        /// back, as PlacePoltergeistOnLevel does.
        /// </summary>
        public void CreatePoltergeistObject(int levelNumber)
        {
            if (fObject.obj == null)
            {
                GameObject newObject = UnityEngine.Object.Instantiate(_poltergeistObjects[fObject.type].obj, new Vector3(posX, _forestLevels[levelNumber][0].endY + _forestPos[levelNumber].personageY,
                    _forestLevels[levelNumber][0].endZ + _forestPos[levelNumber].personageZ), World._modelRotation) as GameObject;
                // Clone names carry the level number as a prefix, so the same prototype on
                // different levels gets different names.
                newObject.name = levelNumber.ToString(World._culture) + "_" + _poltergeistObjects[fObject.type].name;
                // fObject is replaced before the behaviour is added, so the behaviour's copy of
                // this point already holds the new object. PlacePoltergeistOnLevel later finds
                // that behaviour by comparing object references.
                fObject = new ForestObject(newObject, fObject.type, levelNumber);
                segment = new Vector2(posX - _poltergeistObjects[fObject.type].halfWidth, posX + _poltergeistObjects[fObject.type].halfWidth);
                _poltergeistBehaviours[levelNumber].Add(new ForestBehaviour(levelNumber, this));
            }
        }
    }

    /// <summary>
    /// A placed game object with its transform, its fade controller (Visibility for houses and
    /// girls, PoltergeistStatic for poltergeists) and the height step it follows during level
    /// changes.
    /// </summary>
    private struct ForestObject
    {
        public GameObject obj;
        public Transform transform;
        public Visibility visibility;
        public PoltergeistStatic poltergeist;
        /// <summary>
        /// Copied from the level's first layer, so the object rises or sinks with its level by the
        /// same amount per step.
        /// </summary>
        public float deltaY;
        // для домов и людей - индекс на transform в массиве _transforms[Level]
        // для привидений - случайный индекс в массиве _forestPoltergeistObjects
        public int type;

        /// <summary>
        /// A placeholder for a point that has no game object yet. For poltergeists it picks a
        /// random prototype index in [0, count), the integer Random.Range excluding its upper
        /// bound.
        /// </summary>
        public ForestObject(ObjectTypes objectType)
        {
            obj = null;
            transform = null;
            visibility = null;
            poltergeist = null;
            deltaY = 0;
            type = -1;
            if (objectType == ObjectTypes.POLTERGEIST)
                type = UnityEngine.Random.Range(0, _poltergeistObjects.Count);
        }

        /// <summary>
        /// Clones the cached prototype named name under the 'LevelN' object created in
        /// SwitchOnForest. The clone starts fully transparent; ForestBehaviour later moves it and
        /// fades it in.
        /// </summary>
        public ForestObject(String name, int levelNumber)
        {
            obj = UnityEngine.Object.Instantiate(_originals[name], new Vector3(0, 0, 0), World._modelRotation) as GameObject;
            transform = obj.transform;
            transform.parent = _forestTransform.Find("Level" + levelNumber.ToString(World._culture));
            deltaY = _forestLevels[levelNumber][0].deltaY;
            type = -1;
            visibility = obj.AddComponent<Visibility>();
            visibility._renderer = obj.renderer;
            // Houses use an unlit transparent shader and girls a lit transparent one; any other
            // name leaves the default shader unset.
            if (name == "house")
                visibility._defaultShader = Shader.Find("Unlit/Transparent");
            else if (name == "girl")
                visibility._defaultShader = Shader.Find("Transparent/Diffuse");
            visibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 0);
            poltergeist = null;
        }

        /// <summary>
        /// Wraps a freshly instantiated poltergeist and attaches its PoltergeistStatic controller,
        /// passing it the prototype's half-width and the level.
        /// </summary>
        public ForestObject(GameObject newObject, int newType, int levelNumber)
        {
            obj = newObject;
            type = newType;
            transform = obj.transform;
            transform.parent = _forestTransform.Find("Level" + levelNumber.ToString(World._culture));
            deltaY = _forestLevels[levelNumber][0].deltaY;
            visibility = null;
            poltergeist = obj.AddComponent<PoltergeistStatic>();
            poltergeist._halfWidth = _poltergeistObjects[newType].halfWidth;
            poltergeist._currentLevel = levelNumber;
            // The visible levels are the hero's and the two below it, wrapping inside 1 to 6: with
            // the hero on 2 they are 2, 1 and 6. A poltergeist on one of them fades in; on any
            // other level it is hidden at once, and ChangeLevel fades it in when that level is
            // revealed.
            int prevLevelNumber = _heroLevel - 1;
            int prev2LevelNumber = _heroLevel - 2;
            if (prevLevelNumber < 1)
                prevLevelNumber += _levelsCount;
            if (prev2LevelNumber < 1)
                prev2LevelNumber += _levelsCount;
            if (levelNumber == _heroLevel || levelNumber == prevLevelNumber || levelNumber == prev2LevelNumber)
                poltergeist.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1);
            else
                poltergeist.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 0);
        }
    }

    /// <summary>
    /// Ties a point to the object shown there and holds the start and end height and depth used to
    /// slide that object during a level change.
    /// </summary>
    private struct ForestBehaviour
    {
        public ForestPoint point;
        public float beginZ, endZ;
        public float beginY, endY;

        /// <summary>
        /// Moves the level's object to the point, at the level's final first-layer height and depth
        /// plus the given offsets. It then either sets the alpha at once (atStart) or fades the
        /// object in. The object is looked up by level, so that dictionary entry must already
        /// exist.
        /// </summary>
        public ForestBehaviour(Dictionary<int, ForestObject> forestObjects, int levelNumber, ForestPoint newPoint, float offsetY, float offsetZ, bool atStart = false, float startVisibility = 1)
        {
            point = newPoint;
            forestObjects[levelNumber].transform.position = new Vector3(newPoint.posX, _forestLevels[levelNumber][0].endY + offsetY, _forestLevels[levelNumber][0].endZ + offsetZ);
            if (atStart)
                forestObjects[levelNumber].visibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, startVisibility);
            else
                forestObjects[levelNumber].visibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
            // Transition values stay zero until ChangeLevel fills them from the object's current
            // position.
            beginZ = endZ = beginY = endY = 0;
        }

        /// <summary>
        /// Only records the point. Used for poltergeists, whose object is positioned when it is
        /// instantiated.
        /// </summary>
        public ForestBehaviour(int levelNumber, ForestPoint newPoint)
        {
            point = newPoint;
            beginZ = endZ = beginY = endY = 0;
        }
    }

    /// <summary>
    /// A poltergeist prototype kept under the inactive Originals object, with the name used for its
    /// clones and the half-width used for spacing.
    /// </summary>
    private struct ForestPoltergeist
    {
        public GameObject obj;
        public String name;
        public float halfWidth;

        public ForestPoltergeist(String prefab, String nameNew, float newHalfWidth)
        {
            obj = UnityEngine.Object.Instantiate(Resources.Load("Poltergeists/" + prefab), new Vector3(0, 0, 0), 
                World._modelRotation) as GameObject;
            obj.transform.parent = _originalTransform;
            name = nameNew;
            halfWidth = newHalfWidth;
        }
    }

    /// <summary>
    /// A tree found by its segment index. layerNumber says which of the two layer copies it is on
    /// (1 or 2), numberOnLayer is its 1-based number on that copy, and numberOnLevel counts trees
    /// along the whole level; UpdateCredits turns that count into a name index.
    /// </summary>
    private struct ForestTree
    {
        public int layerNumber;
        public int numberOnLayer;
        public int numberOnLevel;
    }

    /// <summary>
    /// Levels are numbered 1 to 6 and wrap; key 0 in _forestLevels is the background.
    /// </summary>
    private const int _levelsCount = 6;
    private const int _heroStartLevel = 5;
    /// <summary>
    /// Each layer copy holds 12 tree segments, so index 12 in the doubled segment lists is tree 1
    /// of the second copy.
    /// </summary>
    private const int _layerTreesCount = 12;
    /// <summary>
    /// Depth step between neighbouring levels, matching the 3-unit spacing of the layer z values in
    /// SwitchOnForest. Six steps (18) carry a level once around the ring.
    /// </summary>
    private const float _levelsDeltaZ = 3;
    /// <summary>
    /// Duration of a level change in seconds; Update divides the elapsed time by it to get the
    /// interpolation factor d.
    /// </summary>
    private const float _changingLevelTimeConst = 1;
    /// <summary>
    /// Margin kept free at both ends of a generation window, so random points lie in [X1 + 20, X2 -
    /// 20].
    /// </summary>
    private const float _emptyDistOnEdge = 20;
    private const float _houseHalfWidth = 3.5f;
    private const float _girlHalfWidth = 0.5f;
    /// <summary>
    /// Minimum distance between a house and a girl or poltergeist, and also the radius
    /// CheckIfHouseIsNearHero tests.
    /// </summary>
    private const float _housePersonageInterval = 7;
    /// <summary>
    /// Minimum distance between a girl and a poltergeist.
    /// </summary>
    private const float _personagesInterval = 3;
    /// <summary>
    /// Extra margin on each side of a house segment that GetNearestSpareLevelPoint keeps the hero
    /// out of.
    /// </summary>
    private const float _heroHouseOffset = 0.6f;
    /// <summary>
    /// Reference screen height for scaling the credits atlas width. At 1080 pixels high the width
    /// becomes 480 * 1080 / 900 = 576.
    /// </summary>
    private const float _originalScreenHeight = 900;
    private const float _originalPledgersTextureWidth = 480;
    /// <summary>
    /// Number of groups the pledger names are dealt into in Initialize.
    /// </summary>
    private const int _pledgerGroupsCount = 12;
    /// <summary>
    /// Null until AssignMobileControlProperty runs; Update checks it before reading touch input.
    /// </summary>
    private static TouchControl _touchPad;

    public static GameObject _forestObject;
    private static GameObject _hudObject;
    private static GameObject _creditsObject;
    private static Transform _forestTransform;
    private static Transform _leavesTransform;
    private static Transform _originalTransform;
    private static Dictionary<String, GameObject> _originals;
    public static HUD _hud;

    // список слоёв с указанием их смены при смене уровней
    private static Dictionary<int, List<ForestLayer>> _forestLevels;
    // список сегментов, в которых возможно сменить уровень
    private static Dictionary<int, List<Vector2>> _levelPassSegments;
    // список сегментов, на которых находятся деревья
    private static Dictionary<int, List<Vector2>> _levelTreeSegments;
    // фактический уровень, на котором находится герой
    public static int _heroLevel;
    /// <summary>
    /// Unwrapped counterpart of _heroLevel. ChangeLevel subtracts the direction from both, but only
    /// _heroLevel wraps into 1 to 6, so this one keeps counting and serves as the key for
    /// remembered point lists. From 5, two forward moves give hero level 3 and real level 3; four
    /// more give hero level 5 and real level -1.
    /// </summary>
    private static int _realLevel;
    /// <summary>
    /// Seconds since the scene started; Update feeds it to TimeEvent every frame.
    /// </summary>
    public static float _forestTime = 0;
    // список уровней, невидимых для игрока, в следущей последовательности:
    // правый уровень невидимой пары, левый уровень невидимой пары, правый уровень видимой пары
    private static int[] _invisibleLevels;
    /// <summary>
    /// -1 when no level change runs, otherwise seconds since it began. The house, girl and
    /// poltergeist timers only switch between -1 and 0 as on/off flags, and all share the factor d
    /// derived from this one.
    /// </summary>
    private static float _changingLevelTime;
    private static float _changingLevelHouseTime;
    private static float _changingLevelGirlTime;
    private static float _changingLevelPoltergeistTime;
    /// <summary>
    /// Half the screen width. A layer copy is moved once its strip edge comes within this many
    /// pixels of the screen edge; credits and poltergeist placement use the same margin.
    /// </summary>
    private static float _layerPixelsThreshold;
    /// <summary>
    /// Debounces joystick input: set by a press that is acted on, cleared by a Use release or by
    /// pushing up.
    /// </summary>
    private static bool _waitForButtonUp = false;
    /// <summary>
    /// True in the evil forest, where sanity drains and poltergeists may appear.
    /// _poltergeistObjects only exists when this is set, so every use checks this flag first.
    /// </summary>
    private static bool _evil = false;
    public static bool _credits = false;
    /// <summary>
    /// Recomputed every non-credits frame from CheckIfHouseIsNear on the hero's level.
    /// </summary>
    public static bool _houseIsNear = false;
    /*** свойства домов ***/
    // частота домов
    private static int _housesFrequency;
    /// <summary>
    /// Doubled on the first home visit, so the first forest draws twice as many houses per window.
    /// </summary>
    private static int _currentHousesFrequency;
    // расстояние, на котором генерируются дома
    private static float _housesDistance;
    // полурасстояние, на котором генерируются дома
    private static float _housesHalfDistance;
    // минимальная дистанция между двумя домами
    private static float _housesInterval;
    /// <summary>
    /// Centre and edges of the current house generation window. Update shifts it by a full distance
    /// when the hero crosses an edge.
    /// </summary>
    private static float _housePointsX;
    private static float _housePointsX1;
    private static float _housePointsX2;
    /*** свойства людей ***/
    // частота людей
    private static int _girlsFrequency;
    // расстояние, на котором генерируются люди
    private static float _girlsDistance;
    // полурасстояние, на котором генерируются люди
    private static float _girlsHalfDistance;
    // минимальная дистанция между двумя девочками
    private static float _girlsInterval;
    /// <summary>
    /// Centre and edges of the girl generation window, shifted the same way as the house window.
    /// </summary>
    private static float _girlPointsX;
    private static float _girlPointsX1;
    private static float _girlPointsX2;
    /*** свойства привидений ***/
    // частота привидений
    private static int _poltergeistsFrequency;
    // расстояние, на котором генерируются привидения
    private static float _poltergeistsDistance;
    // полурасстояние, на котором генерируются привидения
    private static float _poltergeistsHalfDistance;
    // минимальная дистанция между двумя привидениями
    private static float _poltergeistsInterval;
    /// <summary>
    /// Centre and edges of the poltergeist generation window, shifted the same way as the house
    /// window.
    /// </summary>
    private static float _poltergeistPointsX;
    private static float _poltergeistPointsX1;
    private static float _poltergeistPointsX2;

    /*** позиции объектов ***/

    // позиции персонажей (привидений) и домов
    private static Dictionary<int, ForestPos> _forestPos;
    /*** позиции объектов, дистанция ***/

    // отображённые и неотображённые позиции дома на каждом уровне
    private static Dictionary<int, List<ForestPoint>> _housePoints;
    // фактические позиции дома на каждом уровне
    private static Dictionary<int, List<ForestPoint>> _realHousePoints;
    // игровые объекты дома
    private static Dictionary<int, ForestObject> _houseObjects;
    // список данных о плавном передвижении домов вместе со сменой уровней
    private static Dictionary<int, ForestBehaviour> _houseBehaviours;

    /*** позиции объектов, дистанция ***/

    // отображённые и неотображённые позиции человека на каждом уровне
    private static Dictionary<int, List<ForestPoint>> _girlPoints;
    // фактические позиции человека на каждом уровне
    private static Dictionary<int, List<ForestPoint>> _realGirlPoints;
    // игровые объекты человека
    private static Dictionary<int, ForestObject> _girlObjects;
    // список данных о плавном передвижении людей вместе со сменой уровней
    private static Dictionary<int, ForestBehaviour> _girlBehaviours;

    /*** позиции объектов, дистанция ***/

    // отображённые и неотображённые позиции привиденний на каждом уровне
    // (мировые координаты скрыты внутри объидениения)
    private static Dictionary<int, List<ForestPoint>> _poltergeistPoints;
    // фактические позиции привиденний на каждом уровне
    private static Dictionary<int, List<ForestPoint>> _realPoltergeistPoints;
    // список данных о плавном передвижении привиденний вместе со сменой уровней
    private static Dictionary<int, List<ForestBehaviour>> _poltergeistBehaviours;
    // предподготовленные привиденния, игровые объекты которых будут вызываться
    // по мере надобности
    private static List<ForestPoltergeist> _poltergeistObjects;
    // вероятность, что девушка даст увидеть сон в лесу
    private static float _forestDreamProbability;
    // вероятность, что девушка позволит продолжить смотреть сон
    private static float _girlDreamProbability;
    // отключение девушек навсегда
    private static bool _girlsEnabled;
    // исчезновение девочки после монологов, если она не пригласила в сон
    private static bool _girlDisappear;
    // возможность сна в текущем лесу
    private static bool _dreamEnabled;
    // включение странствия в сон, если девушка пригласила, когда герой оказался на родном уровне
    private static bool _showDream;
    // воспроизведения звука пения девушек, не чаще 1 раза за проход
    private static bool _girlSoundPlayed;

    // время исчезания привиденний, если герой не находится на их уровне
    private static float _poltergeistDefaultFadeTime;
    // время исчезания привиденний, если герой находится на их уровне, но далеко от места появлениния привиденния
    private static float _poltergeistHeroFadeTime;
    // время проверки удаления от позиции привиденния
    private static float _poltergeistHeroMovementCheckTime;
    // время, в течении которого видно привиденния
    private static float _poltergeistLifeTime;
    // время, в течении которого привиденния не появляются вообще
    private static float _poltergeistSleepTime;
    // урон от столкновения с привиденнием
    private static float _poltergeistSanityDamage;

    /*** эффект погружения в корни деревьев ***/

    public static Texture2D _insanityRootsTexture;
    public static Material _insanityRootsMaterial;
    // скорость поглощения Safe
    public static float _sanityDamageSpeed;
    /// <summary>
    /// Start and end drain speeds read in Initialize. ResetOnNewGame restores the start value, and
    /// SwitchOnForest interpolates between them by visit count.
    /// </summary>
    private static float _sanityDamageSpeedBegin;
    private static float _sanityDamageSpeedEnd;
    // кол-во посещений дома, при котором достигается конечная скорость поглощения
    private static int _sanityDamageSpeedCount;

    /*** титры ***/
    private static Vector2 _pledgersTextureSize = new Vector2(512, 1024);
    /// <summary>
    /// Credits atlas width scaled to the screen height; UpdateCredits recomputes it every frame.
    /// </summary>
    private static float _pledgersTextureWidth;
    private static float _pledgersTextureHalfWidth;
    public static Dictionary<String, String> _pledgersSetting;
    public static List<String> _pledgers;
    /// <summary>
    /// Index into _pledgers of the tree under the hero in credits mode. It is null when the hero
    /// stands between trees or the tree has no name.
    /// </summary>
    public static int? _creditsBackerIndex = null;
    private static Dictionary<int, int[]> _levelPledgersOrder;
    /// <summary>
    /// Pledger names dealt round-robin into groups keyed 1 to 12.
    /// </summary>
    private static Dictionary<int, List<String>> _levelPledgers;

    /// <summary>
    /// Needs World's touch pad object to exist; until this runs, touch input in Update is ignored.
    /// </summary>
    public static void AssignMobileControlProperty()
    {
        _touchPad = World._touchPadObject.GetComponent<TouchControl>();
    }

    /// <summary>
    /// Reads layout tables and settings once. SwitchOnForest and Update rely on everything set
    /// here.
    /// </summary>
    public static void Initialize()
    {
        // задание координат сегментов, в которых возможно менять уровни, а также координаты сегментов для деревьев
        _levelPassSegments = new Dictionary<int, List<Vector2>>();

        // Pass segments are x ranges where the hero may step to another level. They are measured
        // from the left edge (x1) of the level's tree-layer strip, and the first entries cover one
        // layer copy.
        List<Vector2> levelPassSegments1 = new List<Vector2>();
        levelPassSegments1.Add(new Vector2(00.0f, 01.5f));
        levelPassSegments1.Add(new Vector2(03.8f, 05.4f));
        levelPassSegments1.Add(new Vector2(09.1f, 10.0f));
        levelPassSegments1.Add(new Vector2(12.0f, 14.2f));
        levelPassSegments1.Add(new Vector2(15.7f, 17.4f));
        levelPassSegments1.Add(new Vector2(19.6f, 21.0f));
        levelPassSegments1.Add(new Vector2(21.9f, 23.2f));
        levelPassSegments1.Add(new Vector2(24.6f, 26.3f));
        levelPassSegments1.Add(new Vector2(28.0f, 29.7f));
        levelPassSegments1.Add(new Vector2(31.7f, 32.9f));
        levelPassSegments1.Add(new Vector2(36.4f, 37.3f));
        levelPassSegments1.Add(new Vector2(39.0f, 42.0f));

        // The list is doubled with an offset of 45 to cover the second copy of a 45-wide layer, so
        // the passage test works anywhere on the two-copy strip. Levels 2 and 3 use 44 for their
        // 44-wide layers.
        List<Vector2> newSegments = new List<Vector2>();
        for (int i = 0; i < levelPassSegments1.Count; i++)
            {
                Vector2 segment = new Vector2(levelPassSegments1[i].x + 45, levelPassSegments1[i].y + 45);
                newSegments.Add(segment);
            }
            levelPassSegments1.AddRange(newSegments);

        List<Vector2> levelPassSegments2 = new List<Vector2>();
        levelPassSegments2.Add(new Vector2(00.0f, 00.5f));
        levelPassSegments2.Add(new Vector2(04.0f, 04.4f));
        levelPassSegments2.Add(new Vector2(06.4f, 07.9f));
        levelPassSegments2.Add(new Vector2(09.6f, 12.0f));
        levelPassSegments2.Add(new Vector2(13.6f, 15.8f));
        levelPassSegments2.Add(new Vector2(16.8f, 19.6f));
        levelPassSegments2.Add(new Vector2(21.3f, 22.5f));
        levelPassSegments2.Add(new Vector2(24.5f, 26.1f));
        levelPassSegments2.Add(new Vector2(27.8f, 30.1f));
        levelPassSegments2.Add(new Vector2(31.9f, 32.7f));
        levelPassSegments2.Add(new Vector2(35.6f, 36.2f));
        levelPassSegments2.Add(new Vector2(38.1f, 39.2f));
        levelPassSegments2.Add(new Vector2(43.2f, 44.0f));

        newSegments = new List<Vector2>();
        for (int i = 0; i < levelPassSegments2.Count; i++)
        {
            Vector2 segment = new Vector2(levelPassSegments2[i].x + 44, levelPassSegments2[i].y + 44);
            newSegments.Add(segment);
        }
        levelPassSegments2.AddRange(newSegments);

        List<Vector2> levelPassSegments3 = new List<Vector2>();
        levelPassSegments3.Add(new Vector2(00.0f, 02.1f));
        levelPassSegments3.Add(new Vector2(04.1f, 05.8f));
        levelPassSegments3.Add(new Vector2(07.3f, 09.0f));
        levelPassSegments3.Add(new Vector2(11.1f, 13.3f));
        levelPassSegments3.Add(new Vector2(15.3f, 16.7f));
        levelPassSegments3.Add(new Vector2(17.6f, 19.5f));
        levelPassSegments3.Add(new Vector2(23.0f, 23.8f));
        levelPassSegments3.Add(new Vector2(25.9f, 27.6f));
        levelPassSegments3.Add(new Vector2(29.1f, 30.8f));
        levelPassSegments3.Add(new Vector2(33.3f, 33.7f));
        levelPassSegments3.Add(new Vector2(40.4f, 42.3f));
        levelPassSegments3.Add(new Vector2(43.2f, 44.0f));

        newSegments = new List<Vector2>();
        for (int i = 0; i < levelPassSegments3.Count; i++)
        {
            Vector2 segment = new Vector2(levelPassSegments3[i].x + 44, levelPassSegments3[i].y + 44);
            newSegments.Add(segment);
        }
        levelPassSegments3.AddRange(newSegments);

        // Levels 4 to 6 share the very list objects of levels 1 to 3, matching the repeating layer
        // prefabs (tree3, tree1, tree2).
        _levelPassSegments[1] = levelPassSegments1;
        _levelPassSegments[2] = levelPassSegments2;
        _levelPassSegments[3] = levelPassSegments3;
        _levelPassSegments[4] = levelPassSegments1;
        _levelPassSegments[5] = levelPassSegments2;
        _levelPassSegments[6] = levelPassSegments3;

        // позиции сегментов для нахождения дерева, так как в пространственном представлении существует сдвиг на эти величины
        // относительно позиции начала слоя (сегмента)
        _levelTreeSegments = new Dictionary<int, List<Vector2>>();
        // On level 1 the tree segments fill the gaps between pass segments: the pass ranges 0-1.5
        // and 3.8-5.4 enclose the tree at 1.5-3.8. Their order gives the tree numbers used in
        // credits.
        List<Vector2> treeSegments1 = new List<Vector2>();

        treeSegments1.Add(new Vector2(1.5f, 3.8f));
        treeSegments1.Add(new Vector2(5.4f, 9.1f));
        treeSegments1.Add(new Vector2(10.0f, 12.0f));
        treeSegments1.Add(new Vector2(14.2f, 15.7f));
        treeSegments1.Add(new Vector2(17.4f, 19.6f));
        treeSegments1.Add(new Vector2(21.0f, 21.9f));
        treeSegments1.Add(new Vector2(23.2f, 24.6f));
        treeSegments1.Add(new Vector2(26.3f, 28.0f));
        treeSegments1.Add(new Vector2(29.7f, 31.7f));
        treeSegments1.Add(new Vector2(32.9f, 36.4f));
        treeSegments1.Add(new Vector2(37.3f, 39.0f));
        treeSegments1.Add(new Vector2(42.0f, 45.0f));
        
        newSegments = new List<Vector2>();
        for (int i = 0; i < treeSegments1.Count; i++)
        {
            Vector2 segment = new Vector2(treeSegments1[i].x + 45, treeSegments1[i].y + 45);
            newSegments.Add(segment);
        }
        treeSegments1.AddRange(newSegments);

        List<Vector2> treeSegments2 = new List<Vector2>();
        treeSegments2.Add(new Vector2(0.5f, 4.0f));
        treeSegments2.Add(new Vector2(4.4f, 6.4f));
        treeSegments2.Add(new Vector2(7.9f, 9.6f));
        treeSegments2.Add(new Vector2(12.0f, 13.6f));
        treeSegments2.Add(new Vector2(15.8f, 16.8f));
        treeSegments2.Add(new Vector2(19.6f, 21.3f));
        treeSegments2.Add(new Vector2(22.5f, 24.5f));
        treeSegments2.Add(new Vector2(26.1f, 27.8f));
        treeSegments2.Add(new Vector2(30.1f, 31.9f));
        treeSegments2.Add(new Vector2(32.7f, 35.6f));
        treeSegments2.Add(new Vector2(36.2f, 38.1f));
        treeSegments2.Add(new Vector2(39.2f, 43.2f));

        newSegments = new List<Vector2>();
        for (int i = 0; i < treeSegments2.Count; i++)
        {
            Vector2 segment = new Vector2(treeSegments2[i].x + 44, treeSegments2[i].y + 44);
            newSegments.Add(segment);
        }
        treeSegments2.AddRange(newSegments);

        List<Vector2> treeSegments3 = new List<Vector2>();
        treeSegments3.Add(new Vector2(2.1f, 4.1f));
        treeSegments3.Add(new Vector2(5.8f, 7.3f));
        treeSegments3.Add(new Vector2(9.0f, 11.1f));
        treeSegments3.Add(new Vector2(13.3f, 15.3f));
        treeSegments3.Add(new Vector2(16.7f, 17.8f));
        treeSegments3.Add(new Vector2(19.5f, 23.0f));
        treeSegments3.Add(new Vector2(23.8f, 25.9f));
        treeSegments3.Add(new Vector2(27.6f, 29.1f));
        treeSegments3.Add(new Vector2(30.8f, 33.3f));
        treeSegments3.Add(new Vector2(33.7f, 37.6f));
        treeSegments3.Add(new Vector2(37.6f, 40.4f));
        treeSegments3.Add(new Vector2(42.3f, 43.2f));

        newSegments = new List<Vector2>();
        for (int i = 0; i < treeSegments3.Count; i++)
        {
            Vector2 segment = new Vector2(treeSegments3[i].x + 44, treeSegments3[i].y + 44);
            newSegments.Add(segment);
        }
        treeSegments3.AddRange(newSegments);

        _levelTreeSegments[1] = treeSegments1;
        _levelTreeSegments[2] = treeSegments2;
        _levelTreeSegments[3] = treeSegments3;
        _levelTreeSegments[4] = treeSegments1;
        _levelTreeSegments[5] = treeSegments2;
        _levelTreeSegments[6] = treeSegments3;

        // Per-level permutations of the twelve pledger groups.
        _levelPledgersOrder = new Dictionary<int, int[]>();
        _levelPledgersOrder[1] = new int[] { 12, 11, 10, 9, 8, 7, 1, 2, 3, 4, 5, 6 };
        _levelPledgersOrder[2] = new int[] { 11, 10, 9, 8, 7, 1, 12, 2, 3, 4, 5, 6 };
        _levelPledgersOrder[3] = new int[] { 1, 2, 3, 4, 12, 6, 5, 7, 8, 9, 10, 11 };
        _levelPledgersOrder[4] = new int[] { 12, 11, 10, 9, 8, 7, 1, 2, 3, 4, 5, 6 };
        _levelPledgersOrder[5] = new int[] { 11, 10, 9, 8, 7, 1, 12, 2, 3, 4, 5, 6 };
        _levelPledgersOrder[6] = new int[] { 1, 2, 3, 4, 12, 6, 5, 7, 8, 9, 10, 11 };

        _pledgersSetting = new Dictionary<String, String>();
        World.ReadSettings("pledgers", _pledgersSetting, String.Empty);
        _pledgers = Parsing.StringColumnToList(_pledgersSetting["trees"].Trim());
        _pledgers[_pledgers.Count - 1] = _pledgers[_pledgers.Count - 1].Trim();
        // Names are dealt round-robin: index i goes to group i % 12 + 1, so names 0, 12 and 24
        // land in group 1 and name 13 in group 2.
        _levelPledgers = new Dictionary<int, List<String>>();
        for (int i = 1; i <= _pledgerGroupsCount; i++)
            _levelPledgers[i] = new List<String>();
        for (int i = 0; i < _pledgers.Count; i++)
            _levelPledgers[i % _pledgerGroupsCount + 1].Add(_pledgers[i]);
        Credits.Initialize();

        // Numbers are parsed with World._culture, so the decimal separator does not depend on the
        // device locale.
        _sanityDamageSpeedBegin = Convert.ToSingle(World._settings["forestSanityDamageSpeedBegin"], World._culture);
        _sanityDamageSpeedEnd = Convert.ToSingle(World._settings["forestSanityDamageSpeedEnd"], World._culture);
        _sanityDamageSpeedCount = Convert.ToInt32(World._settings["forestSanityDamageSpeedCount"], World._culture);

        // Half distances are stored because every window edge is computed as centre plus or minus
        // half the distance.
        _housesFrequency = Convert.ToInt32(World._settings["housesFrequenty"], World._culture);
        _housesDistance = Convert.ToSingle(World._settings["housesDistance"], World._culture);
        _housesInterval = Convert.ToSingle(World._settings["housesInterval"], World._culture);
        _housesHalfDistance = _housesDistance / 2;
        
        _girlsFrequency = Convert.ToInt32(World._settings["girlsFrequenty"], World._culture);
        _girlsDistance = Convert.ToSingle(World._settings["girlsDistance"], World._culture);
        _girlsInterval = Convert.ToSingle(World._settings["girlsInterval"], World._culture);
        _girlsHalfDistance = _girlsDistance / 2;

        // The settings give probabilities in percent and they are stored as fractions: 25 becomes
        // 0.25, compared against Random.value.
        _forestDreamProbability = Convert.ToSingle(World._settings["forestDreamProbability"], World._culture) / 100;
        _girlDreamProbability = Convert.ToSingle(World._settings["girlDreamProbability"], World._culture) / 100;

        _poltergeistsFrequency = Convert.ToInt32(World._settings["forestPoltergeistsFrequenty"], World._culture);
        _poltergeistsDistance = Convert.ToSingle(World._settings["forestPoltergeistsDistance"], World._culture);
        _poltergeistsInterval = Convert.ToSingle(World._settings["forestPoltergeistsInterval"], World._culture);
        _poltergeistsHalfDistance = _poltergeistsDistance / 2;

        _poltergeistDefaultFadeTime = Convert.ToSingle(World._settings["forestPoltergeistDefaultFadeTime"], World._culture);
        _poltergeistHeroFadeTime = Convert.ToSingle(World._settings["forestPoltergeistHeroFadeTime"], World._culture);
        _poltergeistHeroMovementCheckTime = Convert.ToSingle(World._settings["forestPoltergeistHeroMovementCheckTime"], World._culture);
        _poltergeistLifeTime = Convert.ToSingle(World._settings["forestPoltergeistLifeTime"], World._culture);
        _poltergeistSleepTime = Convert.ToSingle(World._settings["forestPoltergeistSleepTime"], World._culture);
        _poltergeistSanityDamage = Convert.ToSingle(World._settings["forestPoltergeistSanityDamage"], World._culture);

        // Developer mode makes every forest and every qualifying girl offer a dream.
        if (World._developer)
            _forestDreamProbability = _girlDreamProbability = 1;
    }

    /// <summary>
    /// Restores the start drain speed for a new game; SwitchOnForest sets the speed again on each
    /// entry.
    /// </summary>
    public static void ResetOnNewGame()
    {
        _sanityDamageSpeed = _sanityDamageSpeedBegin;
    }

    /// <summary>
    /// Builds the whole forest scene from scratch. With credits true it builds the credits variant,
    /// which has no houses, girls or poltergeists and adds the named tree layers.
    /// </summary>
    public static void SwitchOnForest(bool credits = false)
    {
        World._state = World.States.FOREST;
        _credits = credits;
        if (!_credits)
        {
            // Coming from the house, its objects are removed; in credits the house environment and
            // any previous forest root are destroyed instead.
            House.DestroyHouseObjects(false);
            Sounds.SwitchOnForest(Sounds.Categories.FOREST);
        }
        else
        {
            UnityEngine.Object.Destroy(House._environmentObject);
            UnityEngine.Object.Destroy(_forestObject);
            Sounds.SwitchOnForest(Sounds.Categories.CREDITS);
        }
        if (World._heroObject == null)
        {
            World.CreateHeroObject();
        }
        if (!_credits)
            World._hero.ResetParameters(Hero.Locations.FOREST);
        else
            World._hero.ResetParameters(Hero.Locations.CREDITS);
        World._gameCamera.SwitchOnForest();
        TimeEvent.ResetEventTime();
        RenderSettings.fog = true;
        RenderSettings.fogColor = new Color(44.0f/255, 26.0f/255, 26.0f/255);
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogDensity = 0.2f;
        RenderSettings.fogStartDistance = 9;
        RenderSettings.fogEndDistance = 15;
        RenderSettings.ambientLight = new Color(84.0f/255, 84.0f/255, 84.0f/255);

        // The forest turns evil once home visits reach the Buka threshold. Credits always use the
        // good variant, with no sanity drain.
        if (House._visitHomeCount < Buka._bukaAppearsAfterVisitHomeCount || _credits)
        {
            _evil = false;
            if (!_credits)
                World._console.AddLog("GOOD_FOREST started.");
            else
                World._console.AddLog("CREDITS_FOREST started.");
            _sanityDamageSpeed = 0;
        }
        else
        {
            _evil = true;
            World._console.AddLog("EVIL_FOREST started.");
            // Drain speed rises linearly from begin to end over _sanityDamageSpeedCount visits,
            // counted from the first. With begin 0.1, end 0.5, count 5 and 3 visits, progress is
            // min(2 / 5, 1) = 0.4 and the speed is 0.1 + 0.4 * 0.4 = 0.26.
            float progress = Math.Min((House._visitHomeCount - 1) * 1.0f / _sanityDamageSpeedCount, 1f);
            _sanityDamageSpeed = _sanityDamageSpeedBegin + (_sanityDamageSpeedEnd - _sanityDamageSpeedBegin) * progress;
        }
        if (_evil)
        {
            TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "enter_evil_forest", 5, false, false, false);
        }
        else
        {
            TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "enter_forest", 5, false, false, false);
        }
        // A new root for everything the scene builds; destroying it takes all its children with
        // it.
        _forestObject = new GameObject("Forest");
        _forestTransform = _forestObject.transform;

        String leavesPrefab;
        if (_evil)
            leavesPrefab = "LeavesWindyParticleSystem";
        else
            leavesPrefab = "LeavesParticleSystem1";
        GameObject leavesObject = UnityEngine.Object.Instantiate(Resources.Load("Forest/Leaves/" + leavesPrefab),
            Vector3.zero, Quaternion.identity) as GameObject;
        leavesObject.name = "leaves";
        _leavesTransform = leavesObject.transform;
        _leavesTransform.parent = _forestTransform;

        if (!_credits || World._mobile)
        {
            _hudObject = new GameObject("HUD");
            _hudObject.transform.parent = _forestTransform;
            _hud = _hudObject.AddComponent<HUD>();
            _hud.SwitchOnForest();
        }

        if (House._visitHomeCount == 1)
            _currentHousesFrequency = _housesFrequency * 2;
        else
            _currentHousesFrequency = _housesFrequency;

        // The 'LevelN' objects group each level's layers. ForestObject finds them by name when
        // parenting houses, girls and poltergeists.
        GameObject levelObject1 = new GameObject("Level1");
        Transform transform1 = levelObject1.transform;
        transform1.parent = _forestTransform;
        GameObject levelObject2 = new GameObject("Level2");
        Transform transform2 = levelObject2.transform;
        transform2.parent = _forestTransform;
        GameObject levelObject3 = new GameObject("Level3");
        Transform transform3 = levelObject3.transform;
        transform3.parent = _forestTransform;
        GameObject levelObject4 = new GameObject("Level4");
        Transform transform4 = levelObject4.transform;
        transform4.parent = _forestTransform;
        GameObject levelObject5 = new GameObject("Level5");
        Transform transform5 = levelObject5.transform;
        transform5.parent = _forestTransform;
        GameObject levelObject6 = new GameObject("Level6");
        Transform transform6 = levelObject6.transform;
        transform6.parent = _forestTransform;

        _forestLevels = new Dictionary<int, List<ForestLayer>>();
        // список слоёв в каждом уровне (нулевой уровень - фон)
        List<ForestLayer> layers1 = new List<ForestLayer>();
        List<ForestLayer> layers2 = new List<ForestLayer>();
        List<ForestLayer> layers3 = new List<ForestLayer>();
        List<ForestLayer> layers4 = new List<ForestLayer>();
        List<ForestLayer> layers5 = new List<ForestLayer>();
        List<ForestLayer> layers6 = new List<ForestLayer>();
        List<ForestLayer> layers7 = new List<ForestLayer>();

        // Background: a single layer 144 wide at z 14, behind every level, with no fading and
        // never shifted by level changes.
        ForestLayer layer_1 = new ForestLayer(144, 0f, 14f, 37, 00, "back", _forestTransform); layers1.Add(layer_1);
        // Each level gets a grass layer at index 0 and a tree layer at index 1, with z falling by
        // 3 per level from 12 to -3. The start visibility of 1 marks levels 3 to 5 as visible,
        // matching _invisibleLevels {6, 1, 2}.
        ForestLayer layer0 = new ForestLayer(44, 1.75f, 12.0f, 0f, 0f, "grass3", transform1, 0.35f, 0); layers2.Add(layer0);
        ForestLayer layer1 = new ForestLayer(44, 1.4f, 9.0f, 0f, 0f, "grass1", transform2, 0.35f, 0); layers3.Add(layer1);
        ForestLayer layer2 = new ForestLayer(44, 1f, 6.0f, 0f, 0f, "grass2", transform3, 0.5f, 1); layers4.Add(layer2);
        ForestLayer layer3 = new ForestLayer(44, 0.7f, 3.0f, 0f, 0f, "grass3", transform4, 0.35f, 1); layers5.Add(layer3);
        ForestLayer layer4 = new ForestLayer(44, 0.35f, 0.0f, 0f, 0f, "grass1", transform5, 0.35f, 1); layers6.Add(layer4);
        ForestLayer layer5 = new ForestLayer(44, -0.5f, -3.0f, 0f, 0f, "grass2", transform6, 0.5f, 0); layers7.Add(layer5);
        
        // Index 1 is the tree layer. CheckVerPassage, GetClosestTreeToHero and
        // GetNearestSpareLevelPoint measure the hero's position from its x1 and width.
        ForestLayer layer6 = new ForestLayer(45f, 3.1f, 12.5f, 0.5f, 0f, "tree3", transform1, 0.3f, 0);
        layers2.Add(layer6);
        ForestLayer layer7 = new ForestLayer(44f, 2.8f, 9.5f, 0.5f, 0f, "tree1", transform2, 0.3f, 0);
        layers3.Add(layer7);
        ForestLayer layer8 = new ForestLayer(44f, 2.5f, 6.5f, 0.5f, 1.1f, "tree2", transform3, 0.3f, 1);
        layers4.Add(layer8);
        ForestLayer layer9 = new ForestLayer(45f, 2.2f, 3.5f, 0.5f, 0f, "tree3", transform4, 0.3f, 1);
        layers5.Add(layer9);
        ForestLayer layer10 = new ForestLayer(44f, 1.9f, 0.5f, 0.5f, 0f, "tree1", transform5, 0.3f, 1);
        layers6.Add(layer10);
        ForestLayer layer11 = new ForestLayer(44f, 1.6f, -2.5f, 0.5f, 1.1f, "tree2", transform6, 0.3f, 0);
        layers7.Add(layer11);

        // Credits add a third layer per level at the tree layer's position; UpdateCredits points
        // each of its materials at a cell of the name atlas.
        if (_credits)
        {
            _pledgersTextureWidth = _originalPledgersTextureWidth * Screen.height / _originalScreenHeight;
            _pledgersTextureHalfWidth = _pledgersTextureWidth / 2;
            GameObject pledgersObject = new GameObject("Pledgers");
            Transform pledgersTransform = pledgersObject.transform;
            pledgersTransform.parent = _forestTransform;
            ForestLayer layer12 = new ForestLayer(45f, 3.1f, 12.5f, 0.5f, 0f, "credits3", transform1, 0.3f, 0, 1);
            layers2.Add(layer12);
            ForestLayer layer13 = new ForestLayer(44f, 2.8f, 9.5f, 0.5f, 0f, "credits1", transform2, 0.3f, 0, 2);
            layers3.Add(layer13);
            ForestLayer layer14 = new ForestLayer(44f, 2.5f, 6.5f, 0.5f, 1.1f, "credits2", transform3, 0.3f, 1, 3);
            layers4.Add(layer14);
            ForestLayer layer15 = new ForestLayer(45f, 2.2f, 3.5f, 0.5f, 0f, "credits3", transform4, 0.3f, 1, 4);
            layers5.Add(layer15);
            ForestLayer layer16 = new ForestLayer(44f, 1.9f, 0.5f, 0.5f, 0f, "credits1", transform5, 0.3f, 1, 5);
            layers6.Add(layer16);
            ForestLayer layer17 = new ForestLayer(44f, 1.6f, -2.5f, 0.5f, 1.1f, "credits2", transform6, 0.3f, 0, 6);
            layers7.Add(layer17);

            _creditsObject = new GameObject("CreditsList");
            _creditsObject.transform.parent = _forestTransform;
            _creditsObject.AddComponent<Credits>();
        }

        _layerPixelsThreshold = Screen.width / 2f;

        // Keys 0 to 6 are added in order, and Update and ChangeLevel walk them by position with
        // ElementAt, so position i must stay level i.
        _forestLevels[0] = layers1;
        _forestLevels[1] = layers2;
        _forestLevels[2] = layers3;
        _forestLevels[3] = layers4;
        _forestLevels[4] = layers5;
        _forestLevels[5] = layers6;
        _forestLevels[6] = layers7;


        _forestTime = 0;
        // With the hero on 5 the visible levels are 3, 4 and 5 and the hidden ones 6, 1 and 2;
        // ChangeLevel rotates this ring.
        _invisibleLevels = new int[3] { 6, 1, 2 };
        _realLevel = _heroLevel = _heroStartLevel;

        // Prototypes live under an inactive object so they stay hidden; clones are parented
        // elsewhere.
        GameObject originalObject = new GameObject("Originals");
        originalObject.SetActive(false);
        _originalTransform = originalObject.transform;
        _originalTransform.parent = _forestTransform;
        _originals = new Dictionary<string, GameObject>();
        CreateOriginalObject("house", "Forest/forest_house");
        CreateOriginalObject("girl", "Forest/forest_girl");

        // Poltergeist tuning is copied into static fields of the poltergeist classes. Only
        // prototypes whose timeline step has been reached by the home visit count are prepared,
        // and an empty list turns poltergeists off for this forest.
        if (_evil)
        {
            PoltergeistBase._heroMovementCheckTimeConst = _poltergeistHeroMovementCheckTime;
            PoltergeistBase._heroFadeTimeConst = _poltergeistHeroFadeTime;
            PoltergeistBase._sleepTimeConst = _poltergeistSleepTime;
            PoltergeistBase._sanityDamage = _poltergeistSanityDamage;
            PoltergeistStatic._defaultFadeTimeConst = _poltergeistDefaultFadeTime;
            PoltergeistStatic._lifeTimeConst = _poltergeistLifeTime;
            _poltergeistObjects = new List<ForestPoltergeist>();

            if (World._timeline["box_man"] <= House._visitHomeCount)
                _poltergeistObjects.Add(new ForestPoltergeist("BoxMan/pugalka_yashik", "box_man", 0.8f));
            if (World._timeline["hive"] <= House._visitHomeCount)
                _poltergeistObjects.Add(new ForestPoltergeist("Hive/pugalka_uley", "hive", 0.8f));
            if (World._timeline["leaves_man_1"] <= House._visitHomeCount)
                _poltergeistObjects.Add(new ForestPoltergeist("LeavesMan/pugalka_someone1", "leaves_man1", 0.8f));
            if (World._timeline["leaves_man_2"] <= House._visitHomeCount)
                _poltergeistObjects.Add(new ForestPoltergeist("LeavesMan/pugalka_someone2", "leaves_man2", 0.8f));
            if (World._timeline["leaves_man_3"] <= House._visitHomeCount)
                _poltergeistObjects.Add(new ForestPoltergeist("LeavesMan/pugalka_someone3", "leaves_man3", 1.0f));
            if (World._timeline["leaves_man_4"] <= House._visitHomeCount)
                _poltergeistObjects.Add(new ForestPoltergeist("LeavesMan/pugalka_someone4", "leaves_man4", 1.2f));
            if (World._timeline["leaves_man_5"] <= House._visitHomeCount)
                _poltergeistObjects.Add(new ForestPoltergeist("LeavesMan/pugalka_someone5", "leaves_man5", 0.8f));
            if (World._timeline["sack_man"] <= House._visitHomeCount)
                _poltergeistObjects.Add(new ForestPoltergeist("SackMan/pugalki_sack", "sack_man", 1.0f));
        }

        _forestPos = new Dictionary<int, ForestPos>();
        _forestPos[1] = new ForestPos(-0.35f);
        _forestPos[2] = new ForestPos(-0.35f);
        _forestPos[3] = new ForestPos(0.0f);
        _forestPos[4] = new ForestPos(-0.35f);
        _forestPos[5] = new ForestPos(-0.35f);
        _forestPos[6] = new ForestPos(0.0f);

        // No transition is running at start.
        _changingLevelTime = _changingLevelHouseTime = _changingLevelGirlTime = _changingLevelPoltergeistTime = -1;
        _realHousePoints = new Dictionary<int, List<ForestPoint>>();
        _realGirlPoints = new Dictionary<int, List<ForestPoint>>();
        _houseBehaviours = new Dictionary<int, ForestBehaviour>();
        _girlBehaviours = new Dictionary<int, ForestBehaviour>();

        if (!_credits)
        {
            _housePoints = new Dictionary<int, List<ForestPoint>>();
            _housePoints[1] = new List<ForestPoint>();
            _housePoints[2] = new List<ForestPoint>();
            _housePoints[3] = new List<ForestPoint>();
            _housePoints[4] = new List<ForestPoint>();
            _housePoints[5] = new List<ForestPoint>();
            _housePoints[6] = new List<ForestPoint>();

            _houseObjects = new Dictionary<int, ForestObject>();
            _houseObjects[1] = new ForestObject("house", 1);
            _houseObjects[2] = new ForestObject("house", 2);
            _houseObjects[3] = new ForestObject("house", 3);
            _houseObjects[4] = new ForestObject("house", 4);
            _houseObjects[5] = new ForestObject("house", 5);
            _houseObjects[6] = new ForestObject("house", 6);

            // Twice the generation distance lies outside the first window. PlaceHouseOnLevel
            // therefore sees a different posX and moves each house to a real point.
            float housePosX = _housesDistance * 2;
            _houseBehaviours[1] = new ForestBehaviour(_houseObjects, 1, new ForestPoint(ObjectTypes.HOUSE, housePosX), _forestPos[1].houseY, _forestPos[1].houseZ, true, 0);
            _houseBehaviours[2] = new ForestBehaviour(_houseObjects, 2, new ForestPoint(ObjectTypes.HOUSE, housePosX), _forestPos[2].houseY, _forestPos[2].houseZ, true, 0);
            _houseBehaviours[3] = new ForestBehaviour(_houseObjects, 3, new ForestPoint(ObjectTypes.HOUSE, housePosX), _forestPos[3].houseY, _forestPos[3].houseZ, true, 1);
            _houseBehaviours[4] = new ForestBehaviour(_houseObjects, 4, new ForestPoint(ObjectTypes.HOUSE, housePosX), _forestPos[4].houseY, _forestPos[4].houseZ, true, 1);
            _houseBehaviours[5] = new ForestBehaviour(_houseObjects, 5, new ForestPoint(ObjectTypes.HOUSE, housePosX), _forestPos[5].houseY, _forestPos[5].houseZ, true, 1);
            _houseBehaviours[6] = new ForestBehaviour(_houseObjects, 6, new ForestPoint(ObjectTypes.HOUSE, housePosX), _forestPos[6].houseY, _forestPos[6].houseZ, true, 0);

            // The first generation window is centred at x 0, spanning minus half to plus half the
            // distance.
            _housePointsX = 0;
            _housePointsX1 = _housePointsX - _housesHalfDistance;
            _housePointsX2 = _housePointsX + _housesHalfDistance;

            _girlPoints = new Dictionary<int, List<ForestPoint>>();
            _girlPoints[1] = new List<ForestPoint>();
            _girlPoints[2] = new List<ForestPoint>();
            _girlPoints[3] = new List<ForestPoint>();
            _girlPoints[4] = new List<ForestPoint>();
            _girlPoints[5] = new List<ForestPoint>();
            _girlPoints[6] = new List<ForestPoint>();

            _girlObjects = new Dictionary<int, ForestObject>();
            _girlObjects[1] = new ForestObject("girl", 1);
            _girlObjects[2] = new ForestObject("girl", 2);
            _girlObjects[3] = new ForestObject("girl", 3);
            _girlObjects[4] = new ForestObject("girl", 4);
            _girlObjects[5] = new ForestObject("girl", 5);
            _girlObjects[6] = new ForestObject("girl", 6);

            float girlPosX = _girlsDistance * 2;
            _girlBehaviours[1] = new ForestBehaviour(_girlObjects, 1, new ForestPoint(ObjectTypes.GIRL, girlPosX), _forestPos[1].personageY, _forestPos[1].personageZ, true, 0);
            _girlBehaviours[2] = new ForestBehaviour(_girlObjects, 2, new ForestPoint(ObjectTypes.GIRL, girlPosX), _forestPos[2].personageY, _forestPos[2].personageZ, true, 0);
            _girlBehaviours[3] = new ForestBehaviour(_girlObjects, 3, new ForestPoint(ObjectTypes.GIRL, girlPosX), _forestPos[3].personageY, _forestPos[3].personageZ, true,1);
            _girlBehaviours[4] = new ForestBehaviour(_girlObjects, 4, new ForestPoint(ObjectTypes.GIRL, girlPosX), _forestPos[4].personageY, _forestPos[4].personageZ, true,1);
            _girlBehaviours[5] = new ForestBehaviour(_girlObjects, 5, new ForestPoint(ObjectTypes.GIRL, girlPosX), _forestPos[5].personageY, _forestPos[5].personageZ, true, 0);
            _girlBehaviours[6] = new ForestBehaviour(_girlObjects, 6, new ForestPoint(ObjectTypes.GIRL, girlPosX), _forestPos[6].personageY, _forestPos[6].personageZ, true, 0);

            _girlPointsX = 0;
            _girlPointsX1 = _girlPointsX - _girlsHalfDistance;
            _girlPointsX2 = _girlPointsX + _girlsHalfDistance;
        }

        // These two exist in every mode because InitializeRealPoints and Update read them; their
        // per-level lists are filled only in an evil forest with prototypes.
        _realPoltergeistPoints = new Dictionary<int, List<ForestPoint>>();
        _poltergeistBehaviours = new Dictionary<int, List<ForestBehaviour>>();
        if (_evil && _poltergeistObjects.Count > 0)
        {
            _poltergeistPoints = new Dictionary<int, List<ForestPoint>>();
            _poltergeistPoints[1] = new List<ForestPoint>();
            _poltergeistPoints[2] = new List<ForestPoint>();
            _poltergeistPoints[3] = new List<ForestPoint>();
            _poltergeistPoints[4] = new List<ForestPoint>();
            _poltergeistPoints[5] = new List<ForestPoint>();
            _poltergeistPoints[6] = new List<ForestPoint>();

            _poltergeistBehaviours[1] = new List<ForestBehaviour>();
            _poltergeistBehaviours[2] = new List<ForestBehaviour>();
            _poltergeistBehaviours[3] = new List<ForestBehaviour>();
            _poltergeistBehaviours[4] = new List<ForestBehaviour>();
            _poltergeistBehaviours[5] = new List<ForestBehaviour>();
            _poltergeistBehaviours[6] = new List<ForestBehaviour>();

            _poltergeistPointsX = 0;
            _poltergeistPointsX1 = _poltergeistPointsX - _poltergeistsHalfDistance;
            _poltergeistPointsX2 = _poltergeistPointsX + _poltergeistsHalfDistance;
        }

        // At start the real level equals the level number. Hidden levels 1, 2 and 6 get points but
        // are not placed, and level 5 also keeps clear of the hero. Houses are drawn first, so
        // girls keep their distance from them.
        if (!_credits)
        {
            DefineHousePoints(1, 1, false);
            DefineHousePoints(2, 2, false);
            DefineHousePoints(3, 3);
            DefineHousePoints(4, 4);
            DefineHousePoints(5, 5, true, true);
            DefineHousePoints(6, 6, false);

            DefineGirlPoints(1, 1, false);
            DefineGirlPoints(2, 2, false);
            DefineGirlPoints(3, 3);
            DefineGirlPoints(4, 4);
            DefineGirlPoints(5, 5, true, true);
            DefineGirlPoints(6, 6, false);
        }

        _houseIsNear = false;

        // Poltergeist points come last, so they keep their distance from the houses and girls
        // already drawn. Those created on hidden levels start transparent.
        if (_evil && _poltergeistObjects.Count > 0)
        {
            DefinePoltergeistPoints(1, 1);
            DefinePoltergeistPoints(2, 2);
            DefinePoltergeistPoints(3, 3);
            DefinePoltergeistPoints(4, 4);
            DefinePoltergeistPoints(5, 5, true);
            DefinePoltergeistPoints(6, 6);
        }

        // Each forest rolls once whether a girl may offer a dream; credits turn girls off
        // completely.
        _girlDisappear = false;
        _girlSoundPlayed = false;
        if (!_credits)
        {
            _girlsEnabled = true;
            if (UnityEngine.Random.value <= _forestDreamProbability)
            {
                _dreamEnabled = true;
                if (World._showConsoleHints)
                    World._console.AddLog("Dream is enabled.");
            }
            else
            {
                _dreamEnabled = false;
                if (World._showConsoleHints)
                    World._console.AddLog("Dream is disabled.");
            }
        }
        else
        {
            _girlsEnabled = false;
            _dreamEnabled = false;
        }
        _showDream = false;

        World.CreateMobileControlType();

    }

    /// <summary>
    /// Instantiates a prefab from Resources once per name and caches it in _originals; a second
    /// call with the same name does nothing.
    /// </summary>
    private static void CreateOriginalObject(String name, String prefab)
    {
        if (!_originals.ContainsKey(name))
        {
            GameObject newObj = UnityEngine.Object.Instantiate(Resources.Load(prefab)) as GameObject;
            newObj.transform.parent = _originalTransform;
            newObj.name = name;
            _originals[name] = newObj;
        }
    }

	/// <summary>
	/// Runs once per frame while the forest is active. The loop index walks _forestLevels (keys 0
	/// to 6) and also the house, girl and poltergeist dictionaries, whose keys start at 1, so there
	/// index i means level i + 1.
	/// </summary>
	public static void Update()
    {
        _forestTime += Time.deltaTime;
        Buka.UpdateMovementRate(Buka._bukaMovementForestTime);

        TimeEvent.Update(_forestTime);

        // обработка перемещений слоёв
        float d = 0;
        // d is the transition progress: 0.5 seconds into a 1-second change gives 0.5. It stays 0
        // when no change runs and can exceed 1 on the frame that ends the change.
        if (_changingLevelTime != -1)
        {
            _changingLevelTime += Time.deltaTime;
            d = _changingLevelTime / _changingLevelTimeConst;
        }

        for (int i = 0; i < _forestLevels.Count; i++)
        {
            List<ForestLayer> layers = _forestLevels.Values.ElementAt(i);
            for (int j = 0; j < layers.Count; j++)
            {
                // Strip edges are projected at distFromCamera, not at the copies' own depth.
                Vector3 worldPos1 = new Vector3(layers[j].x1, layers[j].transform1.position.y, layers[j].distFromCamera);
                Vector3 screenPos1 = World._gameCamera._camera.WorldToScreenPoint(worldPos1);
                Vector3 worldPos2 = new Vector3(layers[j].x2, layers[j].transform2.position.y, layers[j].distFromCamera);
                Vector3 screenPos2 = World._gameCamera._camera.WorldToScreenPoint(worldPos2);

                // Pixels from the left strip edge to the screen's left side, and from the right
                // strip edge to the screen's right side.
                float screenPixels1 = Mathf.Abs(screenPos1.x);
                float screenPixels2 = Mathf.Abs(Screen.width - screenPos2.x);

                // The hero counts as heading toward whichever strip end is nearer: +1 for the
                // right end, -1 for the left.
                float distToHeroFromLayer1 = Mathf.Abs(layers[j].x1 - World._hero._posX);
                float distToHeroFromLayer2 = Mathf.Abs(layers[j].x2 - World._hero._posX);
                int heroDirRelativeToLayer;
                if (distToHeroFromLayer1 > distToHeroFromLayer2)
                    heroDirRelativeToLayer = +1;
                else
                    heroDirRelativeToLayer = -1;

                if (!layers[j].objectMoved)
                {
                    // A copy is moved when the strip edge on the hero's side comes within half a
                    // screen width of that screen edge.
                    if (heroDirRelativeToLayer == -1 && screenPixels1 < _layerPixelsThreshold ||
                        heroDirRelativeToLayer == +1 && screenPixels2 < _layerPixelsThreshold)
                    {
                        // _layerPixelsThreshold - пикселей экрана до края слоя, достаточно, чтобы начать
                        // перемещать предметы

                        // если объект движется в прежнем направлении, то поменять местами текущие transforms
                        float halfWidth = layers[j].width / 2;
                        ForestLayer layer = layers[j];
                        // Moving again in the same direction means the copy moved last now leads,
                        // so the trailing copy must jump. After a reversal, the copy just moved is
                        // the one brought back. With width 44 (copies at 0 and 44, strip -22 to
                        // 66), heading right swaps to transform1, which goes to 66 + 22 = 88, and
                        // the strip becomes 22 to 110.
                        if (heroDirRelativeToLayer == layer.prevHeroDirOnMove)
                        {
                            if (layer.transformToMove == layer.transform1)
                                layer.transformToMove = layer.transform2;
                            else
                                layer.transformToMove = layer.transform1;
                        }

                        if (heroDirRelativeToLayer == -1)
                        {
                            // The moved copy takes the y and z of the copy that stays, so the two
                            // stay aligned even mid-transition.
                            layer.transformToMove.position = new Vector3(layer.x1 - halfWidth, layer.transform1.position.y,
                                layer.transform1.position.z);
                            layer.x1 -= layer.width;
                            layer.x2 -= layer.width;
                        }
                        else if (heroDirRelativeToLayer == +1)
                        {
                            layer.transformToMove.position = new Vector3(layer.x2 + halfWidth, layer.transform2.position.y,
                                layer.transform2.position.z);
                            layer.x1 += layer.width;
                            layer.x2 += layer.width;
                        }
                        layer.prevHeroDirOnMove = heroDirRelativeToLayer;
                        layer.objectMoved = true;
                        // ForestLayer is a struct, so the edited copy has to be stored back into
                        // the list.
                        layers[j] = layer;
                    }
                }
                else
                {
                    // The layer is re-armed only once the edge is more than half a screen away
                    // again, which stops one copy from being moved back and forth on consecutive
                    // frames.
                    if (heroDirRelativeToLayer == -1 && screenPixels1 > _layerPixelsThreshold ||
                        heroDirRelativeToLayer == +1 && screenPixels2 > _layerPixelsThreshold)
                    {
                        ForestLayer layer = layers[j];
                        layer.objectMoved = false;
                        layers[j] = layer;
                    }
                }

                // если происходит плавный переход, то менять позицию y
                if (_changingLevelTime != -1 && i != 0)
                {
                    // On the final frame positions snap to the end values, removing any overshoot
                    // from d above 1.
                    if (d >= 1)
                    {
                        layers[j].transform1.position = new Vector3(layers[j].transform1.position.x, layers[j].endY, layers[j].endZ);
                        layers[j].transform2.position = new Vector3(layers[j].transform2.position.x, layers[j].endY, layers[j].endZ);
                        // The change ends after the last layer of level 6 snaps, the last one
                        // walked. Input is re-enabled and the hero is told the move is over.
                        if (i == 6 && j == layers.Count - 1)
                        {
                            _changingLevelTime = -1;
                            World._gameInputEnabled = true;
                            World._hero.EndForestMove();
                        }
                    }
                    else
                    {
                        // Linear interpolation: a layer going from z 3 to 0 sits at 1.5 when d is
                        // 0.5.
                        float z = layers[j].beginZ + (layers[j].endZ - layers[j].beginZ) * d;
                        float y = layers[j].beginY + (layers[j].endY - layers[j].beginY) * d;
                        layers[j].transform1.position = new Vector3(layers[j].transform1.position.x, y, z);
                        layers[j].transform2.position = new Vector3(layers[j].transform2.position.x, y, z);
                    }
                }
            }
            _forestLevels[_forestLevels.Keys.ElementAt(i)] = layers;

            // размещение домов, людей и привидений на видимых уровнях
            if (i != 0 && Array.IndexOf(_invisibleLevels, i) == -1)
            {
                if (!_credits)
                    PlaceHouseOnLevel(i);
                if (_girlsEnabled)
                    PlaceGirlOnLevel(i);
                if (_evil && _poltergeistObjects.Count > 0)
                    PlacePoltergeistOnLevel(i);
            }

            // домов
            if (_houseBehaviours.Count > i)
            {
                ForestBehaviour b = _houseBehaviours.Values.ElementAt(i);
                if (_changingLevelHouseTime != -1)
                {
                    ForestObject o = _houseObjects.Values.ElementAt(i);
                    if (d >= 1)
                    {
                        o.transform.position = new Vector3(o.transform.position.x, b.endY, b.endZ);
                        // i == 5 is level 6, the last house, so the flag is cleared only after
                        // every house has snapped.
                        if (i == 5)
                            _changingLevelHouseTime = -1;
                    }
                    else
                    {
                        float z = b.beginZ + (b.endZ - b.beginZ) * d;
                        float y = b.beginY + (b.endY - b.beginY) * d;
                        o.transform.position = new Vector3(o.transform.position.x, y, z);
                    }
                }
                _houseBehaviours[_houseBehaviours.Keys.ElementAt(i)] = b;
            }

            // людей
            if (_girlBehaviours.Count > i)
            {
                ForestBehaviour b = _girlBehaviours.Values.ElementAt(i);
                if (_changingLevelGirlTime != -1)
                {
                    ForestObject o = _girlObjects.Values.ElementAt(i);
                    if (d >= 1)
                    {
                        o.transform.position = new Vector3(o.transform.position.x, b.endY, b.endZ);
                        if (i == 5)
                        {
                            _changingLevelGirlTime = -1;
                            // A girl who was near the screen on the level the hero moved into is
                            // removed from that level's points, so she is not placed there again,
                            // and leaves with a sound.
                            if (_girlDisappear)
                            {
                                for (int k = 0; k < _girlPoints[_heroLevel].Count; k++)
                                {
                                    if (_girlPoints[_heroLevel][k].posX == _girlBehaviours[_heroLevel].point.posX)
                                    {
                                        _girlPoints[_heroLevel].RemoveAt(k);
                                        break;
                                    }
                                }
                                Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["bird_fly_away"], -1, true);
                                _girlDisappear = false;
                            }
                            // A dream granted in ChangeLevel starts only after the move has
                            // finished. Girls are turned off first, which replaces _girlBehaviours
                            // with an empty dictionary.
                            if (_showDream)
                            {
                                DisableGirls();
                                ScreenDarken.Run(ScreenDarken.Actions.BEGIN_DREAM);
                                _showDream = false;
                            }
                        }
                    }
                    else
                    {
                        float z = b.beginZ + (b.endZ - b.beginZ) * d;
                        float y = b.beginY + (b.endY - b.beginY) * d;
                        o.transform.position = new Vector3(o.transform.position.x, y, z);
                    }
                }
                // DisableGirls may have just emptied _girlBehaviours in this step, and writing
                // back by position would then fail, so the write is skipped once girls are off.
                if (_girlsEnabled)
                    _girlBehaviours[_girlBehaviours.Keys.ElementAt(i)] = b;
            }

            // привиденний
            if (_poltergeistBehaviours.Count > i)
            {
                // Poltergeists slide like houses, but only those with a live object; ones not yet
                // created or already destroyed are skipped.
                List<ForestBehaviour> plist = _poltergeistBehaviours.Values.ElementAt(i);
                if (_changingLevelPoltergeistTime != -1)
                {
                    for (int j = 0; j < plist.Count; j++)
                    {
                        ForestBehaviour pPoint = plist[j];
                        if (pPoint.point.fObject.obj != null)
                        {
                            if (d >= 1)
                            {
                                plist[j].point.fObject.transform.position = new Vector3(plist[j].point.fObject.transform.position.x, plist[j].endY, plist[j].endZ);
                            }
                            else
                            {
                                float fEndZ = plist[j].beginZ + (plist[j].endZ - plist[j].beginZ) * d;
                                float fEndY = plist[j].beginY + (plist[j].endY - plist[j].beginY) * d;
                                plist[j].point.fObject.transform.position = new Vector3(plist[j].point.fObject.transform.position.x, fEndY, fEndZ);
                            }
                        }
                    }
                }
                // The poltergeist flag has no end check of its own; it is cleared together with
                // the house flag.
                if (_changingLevelHouseTime == -1)
                    _changingLevelPoltergeistTime = -1;
                _poltergeistBehaviours[_poltergeistBehaviours.Keys.ElementAt(i)] = plist;
            }
		}

        // перерасчёт точек появления домов, людей и привиденний
        if (!_credits)
        {
            // дома
            if (World._hero._posX < _housePointsX1)
            {
                // Generation windows move by a whole window width when the hero leaves one. With
                // distance 100 and centre 0 the window is -50 to 50; stepping past 50 gives centre
                // 100 and window 50 to 150.
                _housePointsX = _housePointsX1 - _housesHalfDistance;
                RefreshHousesDistance();
            }
            else if (World._hero._posX > _housePointsX2)
            {
                _housePointsX = _housePointsX2 + _housesHalfDistance;
                RefreshHousesDistance();
            }
        }
        // люди
        if (_girlsEnabled)
            if (World._hero._posX < _girlPointsX1)
            {
                // Girls use their own window and distance, shifted the same way.
                _girlPointsX = _girlPointsX1 - _girlsHalfDistance;
                RefreshGirlsDistance();
            }
            else if (World._hero._posX > _girlPointsX2)
            {
                _girlPointsX = _girlPointsX2 + _girlsHalfDistance;
                RefreshGirlsDistance();
            }
        // привиденния
        if (_evil)
        {
            // Sanity drains continuously in the evil forest at _sanityDamageSpeed per second.
            World._hero.GoInsane(_sanityDamageSpeed * Time.deltaTime, _hud, false);
            if (_poltergeistObjects.Count > 0)
            {
                if (World._hero._posX < _poltergeistPointsX1)
                {
                    // Poltergeists use their own window, shifted the same way; their stale objects
                    // are destroyed in RefreshPoltergeistsDistance.
                    _poltergeistPointsX = _poltergeistPointsX1 - _poltergeistsHalfDistance;
                    RefreshPoltergeistsDistance();
                }
                else if (World._hero._posX > _poltergeistPointsX2)
                {
                    _poltergeistPointsX = _poltergeistPointsX2 + _poltergeistsHalfDistance;
                    RefreshPoltergeistsDistance();
                }
            }
        }

        // Leaf particles follow the hero, held 10 units higher and 10.8 units further in z.
        _leavesTransform.position = new Vector3(World._hero._posX, World._hero._posY + 10, World._hero._posZ + 10.8f);

        // в титрах отслеживание точки, на которую смотрит игрок, и её соответсвие дереву
        if (_credits)
        {
            // In credits, the tree under the hero and the name cells of nearby trees are updated
            // every frame.
            UpdateCredits();
        }
        else
        {
            // если мы рядом со входом в дом, то проверять ввод клавиши
            if (CheckIfHouseIsNear(_heroLevel))
            {
                // Outside credits, the use button is reset whenever no house is within reach.
                _houseIsNear = true;
            }
            else
            {
                _houseIsNear = false;
                UIControls.ChangeUseButton(false);
            }

            if (World._gameInputEnabled)
            {
                if (World._joystickConnected)
                {
					// A joystick press acts only while _waitForButtonUp is clear and then sets it;
					// releasing Use or pushing up clears it again.
					if (_waitForButtonUp) 
					{
						if (Input.GetAxis("Vertical") > 0 || Input.GetButtonUp("Use"))
						{
							_waitForButtonUp = false;
						}
					}
					else
					{
						if (Input.GetAxis("Vertical") > 0 || Input.GetButtonDown("Use"))
						{
							_waitForButtonUp = true;
							if (_houseIsNear)
							{
								// Entering a house picks the next house level, starts the screen
								// fade and plays the door sound.
								House._nextLevel = House.GetRandomLevel();
								ScreenDarken.Run(ScreenDarken.Actions.GO_TO_HOUSE_TIMELINE);
								Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["door_open_close"], -1, true);
							}
						}
					}
                }
                else
                {
                    // Touch: pushing up or tapping the player enters a nearby house, with no
                    // debounce.
                    if (_houseIsNear && _touchPad != null)
                    {
                        if (_touchPad.Position.y > 0 || _touchPad.ClickOnPlayerBegan)
                        {
                            House._nextLevel = House.GetRandomLevel();
                            ScreenDarken.Run(ScreenDarken.Actions.GO_TO_HOUSE_TIMELINE);
                            Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["door_open_close"], -1, true);
                        }
                    }
                }
            }
        }

        // люди
        if (_girlsEnabled)
            PlayGirlSound();

        // общие для сцены события
        if (!World._gamePaused)
        {
            Sounds.UpdateBackgroundFade();
        }
        if (!_credits)
        {
            // для леса периодически воспроизводятся случайно выбранные звуки
            Sounds.UpdateRandomSound("scary_forest", false);
        }
    }

    // Определяется, в каком дереве сидит герой
    private static ForestTree? GetClosestTreeToHero()
    {
        // The hero's offset from the level's tree-layer strip is matched against the doubled tree
        // segment list: indices 0 to 11 lie on the first copy, 12 to 23 on the second.
        float distFromHeroToLeftSide = World._hero._posX - _forestLevels[_heroLevel][1].x1;
        int segmentNumber = FindSegmentIndexOfPoint(distFromHeroToLeftSide, _levelTreeSegments[_heroLevel]);

        if (segmentNumber == -1)
        {
            // Between two trees there is no tree, and the caller clears the shown name.
            return null;
        }

        ForestTree tree = new ForestTree();

        if (segmentNumber < _layerTreesCount)
            tree.numberOnLayer = segmentNumber + 1;
        else
        {
            tree.numberOnLayer = segmentNumber - _layerTreesCount + 1;
        }
        // numberOnLevel counts trees along the whole level: floor(x1 / width) is how many widths
        // the strip has moved, at 12 trees per width. With width 44 and x1 = -22 that is -1, so
        // index 5 gives -12 + 5 = -7; after one move right x1 = 22 and the same index gives 5.
        tree.numberOnLevel = (Mathf.FloorToInt(_forestLevels[_heroLevel][1].x1 / _forestLevels[_heroLevel][1].width) * _layerTreesCount + segmentNumber);

        return tree;
    }

    // отображения слоёв деревьев (преобразование комбинаций level + layer + tree в индекус)
    private static int? ConvertNumberOnLevelToBackerIndex(int forestLevel, int numberOnLevel)
    {
        // Maps a tree number to a name index. Adding 21 turns numbers -21 to 20 into 0 to 41;
        // anything outside gets no name. Levels 1 and 4, 2 and 5, and 3 and 6 share a block of 42
        // names, so level 5 with number 3 gives 42 + 24 = 66. Indices past the end of _pledgers
        // also return null.
        numberOnLevel += 21;
        if (numberOnLevel < 0 || numberOnLevel >= 42)
            return null;

        int levelByModulo = (forestLevel - 1) % 3;
        int backerIndex = levelByModulo * 42 + numberOnLevel;
        if (backerIndex >= _pledgers.Count || backerIndex < 0)
            return null;
        return backerIndex;
    }

    // обновление позиций слоёв в титрах и отображение информации о бекере, находящемся "под курсором"
    private static void UpdateCredits()
    {
        // The hero's own tree sets _creditsBackerIndex.
        ForestTree? closestTree = GetClosestTreeToHero();
        if (closestTree == null)
        {
            _creditsBackerIndex = null;
        }
        else
        {
            _creditsBackerIndex = ConvertNumberOnLevelToBackerIndex(_heroLevel, closestTree.Value.numberOnLevel);
        }

        World._styles[World.Styles.TREE_PLEDGERS].RecalcSize();

        _pledgersTextureWidth = _originalPledgersTextureWidth * Screen.height / _originalScreenHeight;
        _pledgersTextureHalfWidth = _pledgersTextureWidth / 2;

        // For every level, each tree with an end within half a screen width of either screen edge
        // gets its name cell set on the credits layer, index 2.
        for (int i = 1; i <= _levelsCount; i++)
        {
            List<ForestTree> closestTrees = new List<ForestTree>();

            for (int j = 0; j < _levelTreeSegments[i].Count; j++)
            {
                ForestTree tree = new ForestTree();
                Vector3 worldPos1 = new Vector3(_levelTreeSegments[i][j].x + _forestLevels[i][1].x1, _forestLevels[i][2].transform1.position.y, 
                    _forestLevels[i][2].distFromCamera);
                Vector3 screenPos1 = World._gameCamera._camera.WorldToScreenPoint(worldPos1);
                Vector3 worldPos2 = new Vector3(_levelTreeSegments[i][j].y + _forestLevels[i][1].x1, _forestLevels[i][2].transform1.position.y,
                    _forestLevels[i][2].distFromCamera);
                Vector3 screenPos2 = World._gameCamera._camera.WorldToScreenPoint(worldPos2);

                float screenPixels1 = Mathf.Abs(screenPos1.x);
                float screenPixels2 = Mathf.Abs(Screen.width - screenPos2.x);

                if (screenPixels1 < _layerPixelsThreshold || screenPixels2 < _layerPixelsThreshold)
                {
                    // A tree whose left end falls inside the first copy's span, its position ±
                    // width/2, belongs to transform1; otherwise it belongs to the second copy.
                    if (worldPos1.x >= _forestLevels[i][1].transform1.position.x - _forestLevels[i][1].width / 2 &&
                        worldPos1.x <= _forestLevels[i][1].transform1.position.x + _forestLevels[i][1].width / 2)
                        tree.layerNumber = 1;
                    else
                        tree.layerNumber = 2;

                    if (j < _layerTreesCount)
                        tree.numberOnLayer = j + 1;
                    else
                    {
                        tree.numberOnLayer = j - _layerTreesCount + 1;
                    }
                    tree.numberOnLevel = (Mathf.FloorToInt(_forestLevels[i][1].x1 / _forestLevels[i][1].width) * _layerTreesCount + j);

                    closestTrees.Add(tree);
                }
            }
            // Every credits material is reset to offset 0 before the trees near the screen are
            // set.
            for (int j = 0; j < _forestLevels[i][2].visibility1._renderer.materials.Length; j++)
            {
                _forestLevels[i][2].visibility1._renderer.materials[j].
                    mainTextureOffset = new Vector2(0, 0);
                _forestLevels[i][2].visibility2._renderer.materials[j].
                    mainTextureOffset = new Vector2(0, 0);
            }

            for (int j = 0; j < closestTrees.Count; j++)
            {
                int? backerIndex = ConvertNumberOnLevelToBackerIndex(i, closestTrees[j].numberOnLevel);
                Material m = null;
                // Each tree has its own material, indexed by its 1-based number on its copy.
                if (closestTrees[j].layerNumber == 1)
                    m = _forestLevels[i][2].visibility1._renderer.materials[closestTrees[j].numberOnLayer - 1];
                else
                    m = _forestLevels[i][2].visibility2._renderer.materials[closestTrees[j].numberOnLayer - 1];
                // A tree without a name shows a fixed atlas cell.
                if (backerIndex == null)
                {
                    m.mainTextureOffset = new Vector2(1.0f * 15 / 16, 1.0f * 1 / 8);
                    m.mainTextureScale = new Vector2(1.0f / 16, -1.0f * 1 / 8);
                }
                else
                {
                    // The atlas is a 16 by 8 grid, and the negative y scale flips each cell. Name
                    // 66 is column 66 % 16 = 2 and row 66 / 16 = 4, giving offset (0.125, 0.5).
                    int backerNumberInUV = backerIndex.Value % 16;
                    int backerRowInUV = backerIndex.Value / 16;
                    m.mainTextureOffset = new Vector2(1.0f * backerNumberInUV / 16, 1 - 1.0f * backerRowInUV / 8);
                    m.mainTextureScale = new Vector2(1.0f / 16, -1.0f * 1 / 8);
                }
            }
        }
    }

    // при приближении герой к девушке, которая поёт, воспроизводится звук пения
    private static void PlayGirlSound()
    {
        // The girls checked are on the two levels below the hero's, the visible levels other than
        // his own; the girl on his own level is kept transparent.
        int prevLevel_1 = _heroLevel - 1;
        int prevLevel_2 = _heroLevel - 2;
        if (prevLevel_1 < 1)
            prevLevel_1 += _levelsCount;
        if (prevLevel_2 < 1)
            prevLevel_2 += _levelsCount;
        Vector3 pos1 = World._gameCamera._camera.WorldToScreenPoint(_girlObjects[prevLevel_1].transform.position);
        Vector3 pos2 = World._gameCamera._camera.WorldToScreenPoint(_girlObjects[prevLevel_2].transform.position);

        // The sound plays once when either girl comes on screen horizontally and is re-armed only
        // after both have left.
        if (0 <= pos1.x && pos1.x <= Screen.width || 0 <= pos2.x && pos2.x <= Screen.width)
        {
            if (!_girlSoundPlayed)
            {
                Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("bird"), -1, true);
                _girlSoundPlayed = true;
            }
        }
        else
        {
            _girlSoundPlayed = false;
        }
    }

    // плавная смена уровня с указанием либо (+1), либо (-1) для смены уровней вперёд или назад соответственно
    public static void ChangeLevel(int direction)
    {
        // Forward (+1) needs a pass segment and no house nearby; backward is always allowed.
        // Forward lowers the level number and shifts every level one step down in z (3 units),
        // backward the reverse. Input stays off until Update finishes the move.
        if (direction == -1 || (direction == 1 && CheckVerPassage(_heroLevel)))
        {
            World._gameInputEnabled = false;

            // The level that becomes hidden: forward hides the hero's current level, backward the
            // rear visible one. From hidden {6, 1, 2} with the hero on 5, forward gives 6 - 1 = 5
            // and backward gives 2 + 1 = 3. Results outside 1 to 6 wrap once.
            int newInvisibleLevel;
            if (direction == 1)
                newInvisibleLevel = _invisibleLevels[0] - direction;
            else
                newInvisibleLevel = _invisibleLevels[_invisibleLevels.Length - 1] - direction;
            if (newInvisibleLevel < 1 || newInvisibleLevel > _levelsCount)
                newInvisibleLevel += _levelsCount * direction;
            foreach (var o in _forestLevels[newInvisibleLevel])
            {
                o.visibility1.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0, 1);
                o.visibility2.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0, 1);
            }
            if (!_credits)
                _houseObjects[newInvisibleLevel].visibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0, 1);

            // The girl on the level being left fades in if that level stays visible. If she is
            // within 100 pixels of the screen, she is removed from the points, so she is not shown
            // there again.
            if (_girlsEnabled)
            {
                _girlObjects[newInvisibleLevel].visibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0, 1);
                if (newInvisibleLevel != _heroLevel)
                    _girlObjects[_heroLevel].visibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
                Vector3 worldPos = World._gameCamera._camera.WorldToScreenPoint(_girlObjects[_heroLevel].transform.position);
                if (-100 <= worldPos.x && worldPos.x <= Screen.width + 100)
                {
                    for (int k = 0; k < _girlPoints[_heroLevel].Count; k++)
                    {
                        if (_girlPoints[_heroLevel][k].posX == _girlBehaviours[_heroLevel].point.posX)
                        {
                            _girlPoints[_heroLevel].RemoveAt(k);
                            break;
                        }
                    }
                }
            }
            if (_evil && _poltergeistObjects.Count > 0)
            {
                for (int i = 0; i < _poltergeistBehaviours[newInvisibleLevel].Count; i++)
                {
                    ForestBehaviour f = _poltergeistBehaviours[newInvisibleLevel][i];
                    if (f.point.fObject.obj != null)
                        f.point.fObject.poltergeist.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0, 1);
                }
            }

            // The hero level wraps inside 1 to 6: forward from 1 gives 0 + 6 = 6, backward from 6
            // gives 7 - 6 = 1.
            _heroLevel -= direction;
            if (_heroLevel < 1 || _heroLevel > _levelsCount)
                _heroLevel += _levelsCount * direction;

            // The girl on the hero's new level fades out; only girls on the other visible levels
            // are shown.
            if (_girlsEnabled)
                _girlObjects[_heroLevel].visibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0, 1);

            // "виртуальный" (не сдвинутый) уровень
            _realLevel -= direction;

            // уровень, который перерасчитывается следующим после текущего перемещения
            int newRealLevel;
            // The level being revealed. Forward brings in the rear hidden level, which becomes
            // hero level - 2; backward brings in the front hidden level, which becomes the hero's
            // own. From the start state, forward reveals 2 and backward reveals 6.
            if (direction == 1)
                newRealLevel = _invisibleLevels[_invisibleLevels.Length - 1];
            else
                newRealLevel = _invisibleLevels[0];

            // When the revealed level lies on the wrong side of the hero in z, it is moved around
            // the ring by six level steps. Its old poltergeists are destroyed and their behaviours
            // dropped, as new ones are drawn below.
            bool moveForestLayers = false;
            if (direction == 1 && _forestLevels[newRealLevel][0].transform1.position.z < World._hero._posZ ||
                direction == -1 && _forestLevels[newRealLevel][0].transform1.position.z > World._hero._posZ)
            {
                moveForestLayers = true;
                if (_evil && _poltergeistObjects.Count > 0)
                {
                    _poltergeistBehaviours[newRealLevel] = new List<ForestBehaviour>();
                    for (int i = 0; i < _poltergeistPoints[newRealLevel].Count; i++)
                    {
                        ForestPoint p = _poltergeistPoints[newRealLevel][i];
                        UnityEngine.Object.Destroy(p.fObject.obj);
                    }
                }
            }

            // New points for the revealed level are keyed by its unwrapped level: _realLevel - 2
            // forward, _realLevel backward. Cached lists are reused, so walking back onto a level
            // inside the same window shows the same houses.
            if (!_credits)
            {
                if (direction == 1)
                {
                    int prevRealLevel = _realLevel - 2;
                    DefineHousePoints(newRealLevel, prevRealLevel);
                    if (_girlsEnabled)
                    {
                        DefineGirlPoints(newRealLevel, prevRealLevel);
                        // A girl near the screen on the hero's new level will fly away when the
                        // move ends. If dreams are on and the hero stands within 2.5 units of her,
                        // one roll against _girlDreamProbability decides the dream.
                        Vector3 worldPos = World._gameCamera._camera.WorldToScreenPoint(_girlObjects[_heroLevel].transform.position);
                        if (-100 <= worldPos.x && worldPos.x <= Screen.width + 100)
                        {
                            _girlDisappear = true;
                            if (_dreamEnabled)
                            {
                                if (Mathf.Abs(World._hero._posX - _girlObjects[_heroLevel].transform.position.x) <= 2.5f)
                                {
                                    if (UnityEngine.Random.value <= _girlDreamProbability)
                                        _showDream = true;
                                }
                            }
                        }
                    }
                    if (_evil && _poltergeistObjects.Count > 0)
                    {
                        DefinePoltergeistPoints(newRealLevel, prevRealLevel);
                    }
                }
                else
                {
                    DefineHousePoints(newRealLevel, _realLevel);
                    if (_girlsEnabled)
                    {
                        DefineGirlPoints(newRealLevel, _realLevel);
                    }
                    if (_evil && _poltergeistObjects.Count > 0)
                    {
                        DefinePoltergeistPoints(newRealLevel, _realLevel);
                    }
                }
            }
            
            // The ring jump is six level steps: a layer with deltaY 0.3 moves 1.8 in y and 18 in
            // z, forward adding and backward subtracting.
            if (moveForestLayers)
                foreach (var o in _forestLevels[newRealLevel])
                {
                    float endY1 = o.transform1.position.y + o.deltaY * _levelsCount * direction;
                    float endY2 = o.transform2.position.y + o.deltaY * _levelsCount * direction;
                    float endZ1 = o.transform1.position.z + _levelsDeltaZ * _levelsCount * direction;
                    float endZ2 = o.transform2.position.z + _levelsDeltaZ * _levelsCount * direction;
                    o.transform1.position = new Vector3(o.transform1.position.x, endY1, endZ1);
                    o.transform2.position = new Vector3(o.transform2.position.x, endY2, endZ2);
                }
            if (!_credits)
            {
                if (moveForestLayers)
                {
                    float endHouseY = _houseObjects[newRealLevel].transform.position.y + _houseObjects[newRealLevel].deltaY * _levelsCount * direction;
                    float endHouseZ = _houseObjects[newRealLevel].transform.position.z + _levelsDeltaZ * _levelsCount * direction;
                    _houseObjects[newRealLevel].transform.position = new Vector3(_houseObjects[newRealLevel].transform.position.x, endHouseY, endHouseZ);
                    if (_girlsEnabled)
                    {
                        float endGirlY = _girlObjects[newRealLevel].transform.position.y + _girlObjects[newRealLevel].deltaY * _levelsCount * direction;
                        float endGirlZ = _girlObjects[newRealLevel].transform.position.z + _levelsDeltaZ * _levelsCount * direction;
                        _girlObjects[newRealLevel].transform.position = new Vector3(_girlObjects[newRealLevel].transform.position.x, endGirlY, endGirlZ);
                    }
                    if (_evil && _poltergeistObjects.Count > 0)
                    {
                        for (int i = 0; i < _poltergeistBehaviours[newRealLevel].Count; i++)
                        {
                            ForestBehaviour f = _poltergeistBehaviours[newRealLevel][i];
                            if (f.point.fObject.obj != null)
                            {
                                float endPoltergeistY = f.point.fObject.transform.position.y + _levelsCount * f.point.fObject.deltaY * direction;
                                float endPoltergeistZ = f.point.fObject.transform.position.z + _levelsDeltaZ * _levelsCount * direction;
                                f.point.fObject.transform.position = new Vector3(f.point.fObject.transform.position.x, endPoltergeistY, endPoltergeistZ);
                            }
                        }
                    }
                }
            }
            
            // The revealed level's layers and house fade in; its girl fades in only if it is not
            // the hero's level.
            foreach (var o in _forestLevels[newRealLevel])
            {
                o.visibility1.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
                o.visibility2.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
            }
            if (!_credits)
            {
                _houseObjects[newRealLevel].visibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
            }
            if (_girlsEnabled && newRealLevel != _heroLevel)
            {
                _girlObjects[newRealLevel].visibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
            }
            if (_evil && _poltergeistObjects.Count > 0)
            {
                for (int i = 0; i < _poltergeistBehaviours[newRealLevel].Count; i++)
                {
                    ForestBehaviour f = _poltergeistBehaviours[newRealLevel][i];
                    if (f.point.fObject.obj != null)
                        f.point.fObject.poltergeist.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
                }
            }

            // перемеcтить передние слои невидимого уровня в конец
            if (direction == 1)
                foreach (var o in _forestLevels[_invisibleLevels[0]])
                {
                    // Forward only: layers of the old rear hidden level whose z is below 0 get the
                    // same six-step jump.
                    if (o.transform1.position.z < 00)
                    {
                        float newY1 = (o.transform1.position.y + o.deltaY * _levelsCount * direction);
                        float newY2 = (o.transform2.position.y + o.deltaY * _levelsCount * direction);
                        float newZ1 = (o.transform1.position.z + _levelsDeltaZ * _levelsCount * direction);
                        float newZ2 = (o.transform2.position.z + _levelsDeltaZ * _levelsCount * direction);
                        o.transform1.position = new Vector3(o.transform1.position.x, newY1, newZ1);
                        o.transform2.position = new Vector3(o.transform2.position.x, newY2, newZ2);
                    }
                }

            // Every level except the background gets a new transition one level step long; forward
            // lowers y by deltaY and z by 3. objectMoved is cleared so layer recycling
            // re-evaluates after the shift.
            for (int i = 1; i < _forestLevels.Count; i++)
            {
                List<ForestLayer> layers = _forestLevels.Values.ElementAt(i);
                for (int j = 0; j < layers.Count; j++)
                {
                    ForestLayer layer = layers[j];
                    // размещение новых точек, для плавного перехода между уровнями
                    layer.beginY = layer.transform1.position.y;
                    layer.endY = layer.transform1.position.y - layer.deltaY * direction;
                    layer.beginZ = layer.transform1.position.z;
                    layer.endZ = layer.transform1.position.z - _levelsDeltaZ * direction;
                    layer.objectMoved = false;
                    layers[j] = layer;
                }
                _forestLevels[_forestLevels.Keys.ElementAt(i)] = layers;
            }
            
            // размещение новых точек для объектов, для плавного перехода между уровнями
            for (int i = 0; i < _houseBehaviours.Count; i++)
            {
                // Houses, girls and live poltergeists get the same one-step transition from their
                // current positions, and their flags are started. An empty dictionary leaves its
                // flag off.
                ForestBehaviour b = _houseBehaviours.Values.ElementAt(i);
                ForestObject o = _houseObjects.Values.ElementAt(i);
                b.beginY = o.transform.position.y;
                b.endY = o.transform.position.y - o.deltaY * direction;
                b.beginZ = o.transform.position.z;
                b.endZ = o.transform.position.z - _levelsDeltaZ * direction;
                _houseBehaviours[_houseBehaviours.Keys.ElementAt(i)] = b;
                _changingLevelHouseTime = 0;
            }
            for (int i = 0; i < _girlBehaviours.Count; i++)
            {
                ForestBehaviour b = _girlBehaviours.Values.ElementAt(i);
                ForestObject o = _girlObjects.Values.ElementAt(i);
                b.beginY = o.transform.position.y;
                b.endY = o.transform.position.y - o.deltaY * direction;
                b.beginZ = o.transform.position.z;
                b.endZ = o.transform.position.z - _levelsDeltaZ * direction;
                _girlBehaviours[_girlBehaviours.Keys.ElementAt(i)] = b;
                _changingLevelGirlTime = 0;
            }
            for (int i = 0; i < _poltergeistBehaviours.Count; i++)
            {
                List<ForestBehaviour> plist = _poltergeistBehaviours.Values.ElementAt(i);
                for (int j = 0; j < plist.Count; j++)
                {
                    ForestBehaviour pPoint = plist[j];
                    if (pPoint.point.fObject.obj != null)
                    {
                        pPoint.beginY = pPoint.point.fObject.transform.position.y;
                        pPoint.endY = pPoint.point.fObject.transform.position.y - pPoint.point.fObject.deltaY * direction;
                        pPoint.beginZ = pPoint.point.fObject.transform.position.z;
                        pPoint.endZ = pPoint.point.fObject.transform.position.z - _levelsDeltaZ * direction;
                        plist[j] = pPoint;
                    }
                }
                _poltergeistBehaviours[_poltergeistBehaviours.Keys.ElementAt(i)] = plist;
                _changingLevelPoltergeistTime = 0;
            }

            // позиционирование героя
            if (direction == -1 && !CheckVerPassage(_heroLevel))
                World._hero.SwitchOnForestMove(GetNearestSpareLevelPoint(_heroLevel), 1);

            // переопределение видимых и невидимых уровней
            if (direction == 1)
            {
                // The hidden set is three consecutive levels: forward starts at the newly hidden
                // level and counts up, backward ends at it and counts down. Out-of-range entries
                // wrap once, so from {6, 1, 2} forward gives {5, 6, 7}, wrapped to {5, 6, 1}.
                _invisibleLevels[0] = newInvisibleLevel;
                _invisibleLevels[1] = newInvisibleLevel + 1;
                _invisibleLevels[2] = newInvisibleLevel + 2;
            }
            else
            {
                _invisibleLevels[2] = newInvisibleLevel;
                _invisibleLevels[1] = newInvisibleLevel - 1;
                _invisibleLevels[0] = newInvisibleLevel - 2;
            }
            for (int i = 0; i < _invisibleLevels.Length; i++)
                if (_invisibleLevels[i] < 1 || _invisibleLevels[i] > _levelsCount)
                    _invisibleLevels[i] -= _levelsCount * direction;

            // Starting the timer makes Update interpolate from the next frame on.
            _changingLevelTime = 0;

            World._hero.BeginForestMove();
        }
    }

    // определение точек, которые преобразовываются в слежующие графические объекты: дома, людей и привиденний
    private static void DefineHousePoints(int levelNumber, int realLevel, bool placeHouse = true, bool heroStartLevel = false)
    {
        // дома не должны появляться слишком близко к другим домам, людям и привидениям на соседних уровнях
        if (!_realHousePoints.ContainsKey(realLevel) || _realHousePoints[realLevel].Count == 0)
        {
            // Points are drawn only for a real level with no cached points, by rejection sampling
            // inside the window minus its edge margins. A candidate is redrawn until it is far
            // enough from the houses already drawn here, from houses on the two real levels on
            // either side, from girls and poltergeists on those levels and its own, and, on the
            // start level, from the hero.
            List<ForestPoint> newHousePoints = new List<ForestPoint>();
            int prevLevelNumber = realLevel - 1;
            int prev2LevelNumber = realLevel - 2;
            int nextLevelNumber = realLevel + 1;
            int next2LevelNumber = realLevel + 2;
            InitializeRealPoints(realLevel, prevLevelNumber, prev2LevelNumber, nextLevelNumber, next2LevelNumber);

            List<ForestPoint> firstPoints = new List<ForestPoint>();
            // The hero marker is a bare point at his x; only its posX matters for spacing.
            firstPoints.Add(new ForestPoint(World._hero._posX, 0.65f));

            for (int i = 0; i < _currentHousesFrequency; i++)
            {
                float minPoint = _housePointsX1 + _emptyDistOnEdge;
                float maxPoint = _housePointsX2 - _emptyDistOnEdge;
                float randomValue = UnityEngine.Random.Range(minPoint, maxPoint);

                // Проверка, сходится ли интервал между домами со всеми сгенерированными точками
                while
                    (
                    !CheckForestInterval(newHousePoints, randomValue, _housesInterval) ||
                    !CheckForestInterval(_realHousePoints[prevLevelNumber], randomValue, _housesInterval) ||
                    !CheckForestInterval(_realHousePoints[prev2LevelNumber], randomValue, _housesInterval) ||
                    !CheckForestInterval(_realHousePoints[nextLevelNumber], randomValue, _housesInterval) ||
                    !CheckForestInterval(_realHousePoints[next2LevelNumber], randomValue, _housesInterval) ||

                    !CheckForestInterval(_realGirlPoints[realLevel], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realGirlPoints[prevLevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realGirlPoints[prev2LevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realGirlPoints[nextLevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realGirlPoints[next2LevelNumber], randomValue, _housePersonageInterval) ||

                    !CheckForestInterval(_realPoltergeistPoints[realLevel], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[prevLevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[prev2LevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[nextLevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[next2LevelNumber], randomValue, _housePersonageInterval) ||

                    (heroStartLevel == true && !CheckForestInterval(firstPoints, randomValue, _housePersonageInterval))
                    
                    )
                {
                    randomValue = UnityEngine.Random.Range(minPoint, maxPoint);
                };

                newHousePoints.Add(new ForestPoint(ObjectTypes.HOUSE, randomValue));
            }
            _realHousePoints[realLevel] = newHousePoints;
        }
        // The list for levelNumber is the cached list object itself, so later edits show in both.
        _housePoints[levelNumber] = _realHousePoints[realLevel];
        // Developer mode puts the first house of the start level at x 5.
        if (World._developer && realLevel == _heroStartLevel && levelNumber == _heroStartLevel)
        {
            ForestPoint forestPoint = new ForestPoint(ObjectTypes.HOUSE, 5);
            _realHousePoints[realLevel][0] = forestPoint;
            _housePoints[levelNumber][0] = forestPoint;
        }
        if (placeHouse)
            PlaceHouseOnLevel(levelNumber);
    }

    /// <summary>
    /// Same scheme as DefineHousePoints for girls: spaced by _girlsInterval from girls, 7 from
    /// houses and 3 from poltergeists. PlaceGirlOnLevel later picks the point nearest the hero from
    /// this list.
    /// </summary>
    private static void DefineGirlPoints(int levelNumber, int realLevel, bool placeGirl = true, bool heroStartLevel = false)
    {
        // девушки не должны появляться слишком близко к другим девушкам, домам и привидениям на соседних уровнях
        if (!_realGirlPoints.ContainsKey(realLevel) || _realGirlPoints[realLevel].Count == 0)
        {
            List<ForestPoint> newGirlPoints = new List<ForestPoint>();
            int prevLevelNumber = realLevel - 1;
            int prev2LevelNumber = realLevel - 2;
            int nextLevelNumber = realLevel + 1;
            int next2LevelNumber = realLevel + 2;
            InitializeRealPoints(realLevel, prevLevelNumber, prev2LevelNumber, nextLevelNumber, next2LevelNumber);

            List<ForestPoint> firstPoints = new List<ForestPoint>();
            firstPoints.Add(new ForestPoint(World._hero._posX, 0.65f));

            for (int i = 0; i < _girlsFrequency; i++)
            {
                float minPoint = _girlPointsX1 + _emptyDistOnEdge;
                float maxPoint = _girlPointsX2 - _emptyDistOnEdge;
                float randomValue = UnityEngine.Random.Range(minPoint, maxPoint);

                // Проверка, сходится ли интервал между личностями со всеми сгенерированными точками
                while
                    (
                    !CheckForestInterval(newGirlPoints, randomValue, _girlsInterval) ||
                    !CheckForestInterval(_realGirlPoints[prevLevelNumber], randomValue, _girlsInterval) ||
                    !CheckForestInterval(_realGirlPoints[prev2LevelNumber], randomValue, _girlsInterval) ||
                    !CheckForestInterval(_realGirlPoints[nextLevelNumber], randomValue, _girlsInterval) ||
                    !CheckForestInterval(_realGirlPoints[next2LevelNumber], randomValue, _girlsInterval) ||

                    !CheckForestInterval(_realHousePoints[realLevel], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realHousePoints[prevLevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realHousePoints[prev2LevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realHousePoints[nextLevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realHousePoints[next2LevelNumber], randomValue, _housePersonageInterval) ||

                    !CheckForestInterval(_realPoltergeistPoints[realLevel], randomValue, _personagesInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[prevLevelNumber], randomValue, _personagesInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[prev2LevelNumber], randomValue, _personagesInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[nextLevelNumber], randomValue, _personagesInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[next2LevelNumber], randomValue, _personagesInterval) ||

                    (heroStartLevel == true && !CheckForestInterval(firstPoints, randomValue, _personagesInterval))

                    )
                {
                    randomValue = UnityEngine.Random.Range(minPoint, maxPoint);
                };

                newGirlPoints.Add(new ForestPoint(ObjectTypes.GIRL, randomValue));
            }

            _realGirlPoints[realLevel] = newGirlPoints;
        }
        _girlPoints[levelNumber] = _realGirlPoints[realLevel];
        // Developer mode puts the first girl of level 4, the level below the start level, at x -5.
        if (World._developer && realLevel == _heroStartLevel - 1 && levelNumber == _heroStartLevel - 1)
        {
            ForestPoint forestPoint = new ForestPoint(ObjectTypes.GIRL, -5);
            _realGirlPoints[realLevel][0] = forestPoint;
            _girlPoints[levelNumber][0] = forestPoint;
        }

        if (placeGirl)
            PlaceGirlOnLevel(levelNumber);
    }

    /// <summary>
    /// Same scheme for poltergeists, except that the points are always placed at once, on any
    /// level. ForestObject keeps those created on hidden levels transparent.
    /// </summary>
    private static void DefinePoltergeistPoints(int levelNumber, int realLevel, bool heroStartLevel = false)
    {
        if (!_realPoltergeistPoints.ContainsKey(realLevel) || _realPoltergeistPoints[realLevel].Count == 0)
        {
            List<ForestPoint> newPoltergeistPoints = new List<ForestPoint>();
            int prevLevelNumber = realLevel - 1;
            int prev2LevelNumber = realLevel - 2;
            int nextLevelNumber = realLevel + 1;
            int next2LevelNumber = realLevel + 2;
            InitializeRealPoints(realLevel, prevLevelNumber, prev2LevelNumber, nextLevelNumber, next2LevelNumber);

            List<ForestPoint> firstPoints = new List<ForestPoint>();
            firstPoints.Add(new ForestPoint(World._hero._posX, 0.65f));

            for (int i = 0; i < _poltergeistsFrequency; i++)
            {
                float minPoint = _poltergeistPointsX1 + _emptyDistOnEdge;
                float maxPoint = _poltergeistPointsX2 - _emptyDistOnEdge;
                float randomValue = UnityEngine.Random.Range(minPoint, maxPoint);

                // Проверка интервала с привидениями, домами и людьми
                while
                    (
                    !CheckForestInterval(newPoltergeistPoints, randomValue, _poltergeistsInterval) ||

                    !CheckForestInterval(_realPoltergeistPoints[prevLevelNumber], randomValue, _poltergeistsInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[prev2LevelNumber], randomValue, _poltergeistsInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[nextLevelNumber], randomValue, _poltergeistsInterval) ||
                    !CheckForestInterval(_realPoltergeistPoints[next2LevelNumber], randomValue, _poltergeistsInterval) ||

                    !CheckForestInterval(_realHousePoints[realLevel], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realHousePoints[prevLevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realHousePoints[prev2LevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realHousePoints[nextLevelNumber], randomValue, _housePersonageInterval) ||
                    !CheckForestInterval(_realHousePoints[next2LevelNumber], randomValue, _housePersonageInterval) ||

                    !CheckForestInterval(_realGirlPoints[realLevel], randomValue, _personagesInterval) ||
                    !CheckForestInterval(_realGirlPoints[prevLevelNumber], randomValue, _personagesInterval) ||
                    !CheckForestInterval(_realGirlPoints[prev2LevelNumber], randomValue, _personagesInterval) ||
                    !CheckForestInterval(_realGirlPoints[nextLevelNumber], randomValue, _personagesInterval) ||
                    !CheckForestInterval(_realGirlPoints[next2LevelNumber], randomValue, _personagesInterval) ||

                    (heroStartLevel == true && !CheckForestInterval(firstPoints, randomValue, _personagesInterval))

                    )
                {
                    randomValue = UnityEngine.Random.Range(minPoint, maxPoint);
                };

                newPoltergeistPoints.Add(new ForestPoint(ObjectTypes.POLTERGEIST, randomValue));
            }
            _realPoltergeistPoints[realLevel] = newPoltergeistPoints;
        }
        _poltergeistPoints[levelNumber] = _realPoltergeistPoints[realLevel];
        PlacePoltergeistOnLevel(levelNumber);
    }

    /// <summary>
    /// Makes sure every neighbour key has a list, possibly empty, so the spacing checks can index
    /// them. Neighbour keys are unwrapped and may be 0 or negative.
    /// </summary>
    private static void InitializeRealPoints(int realLevel, int prevLevel, int prev2Level, int nextLevel, int next2Level)
    {
        if (!_realHousePoints.ContainsKey(realLevel))
            _realHousePoints[realLevel] = new List<ForestPoint>();
        if (!_realHousePoints.ContainsKey(prevLevel))
            _realHousePoints[prevLevel] = new List<ForestPoint>();
        if (!_realHousePoints.ContainsKey(prev2Level))
            _realHousePoints[prev2Level] = new List<ForestPoint>();
        if (!_realHousePoints.ContainsKey(nextLevel))
            _realHousePoints[nextLevel] = new List<ForestPoint>();
        if (!_realHousePoints.ContainsKey(next2Level))
            _realHousePoints[next2Level] = new List<ForestPoint>();

        if (!_realGirlPoints.ContainsKey(realLevel))
            _realGirlPoints[realLevel] = new List<ForestPoint>();
        if (!_realGirlPoints.ContainsKey(prevLevel))
            _realGirlPoints[prevLevel] = new List<ForestPoint>();
        if (!_realGirlPoints.ContainsKey(prev2Level))
            _realGirlPoints[prev2Level] = new List<ForestPoint>();
        if (!_realGirlPoints.ContainsKey(nextLevel))
            _realGirlPoints[nextLevel] = new List<ForestPoint>();
        if (!_realGirlPoints.ContainsKey(next2Level))
            _realGirlPoints[next2Level] = new List<ForestPoint>();

        if (!_realPoltergeistPoints.ContainsKey(realLevel))
            _realPoltergeistPoints[realLevel] = new List<ForestPoint>();
        if (!_realPoltergeistPoints.ContainsKey(prevLevel))
            _realPoltergeistPoints[prevLevel] = new List<ForestPoint>();
        if (!_realPoltergeistPoints.ContainsKey(prev2Level))
            _realPoltergeistPoints[prev2Level] = new List<ForestPoint>();
        if (!_realPoltergeistPoints.ContainsKey(nextLevel))
            _realPoltergeistPoints[nextLevel] = new List<ForestPoint>();
        if (!_realPoltergeistPoints.ContainsKey(next2Level))
            _realPoltergeistPoints[next2Level] = new List<ForestPoint>();
    }

    // проверка, что интервал не слишком мал
    private static bool CheckForestInterval(List<ForestPoint> points, float pointX, float interval)
    {
        // True when pointX is at least interval from every point; an empty list always passes.
        // With interval 7 and a point at 10, 17 passes and 16.9 fails.
        for (int j = 0; j < points.Count; j++)
        {
            if (Mathf.Abs(pointX - points[j].posX) < interval)
                return false;
        }
        return true;
    }

    // размещение домика на конкретном уровне
    private static void PlaceHouseOnLevel(int levelNumber)
    {
        // Each level has one house object, moved to the point nearest the hero. It is
        // repositioned, and faded in again, only when that point changes.
        ForestPoint housePoint = GetNearestForestPoint(World._hero._posX, _housePoints[levelNumber]);
        ForestBehaviour b = _houseBehaviours[levelNumber];
        if (b.point.posX != housePoint.posX)
            _houseBehaviours[levelNumber] = new ForestBehaviour(_houseObjects, levelNumber, 
                new ForestPoint(housePoint.posX, _houseHalfWidth), _forestPos[levelNumber].houseY, _forestPos[levelNumber].houseZ);
    }

    // размещение личности на конкретном уровне
    private static void PlaceGirlOnLevel(int levelNumber)
    {
        // On the hero's own level the girl is moved but kept at alpha 0; elsewhere she fades in.
        ForestPoint girlPoint = GetNearestForestPoint(World._hero._posX, _girlPoints[levelNumber]);
        ForestBehaviour b = _girlBehaviours[levelNumber];
        if (b.point.posX != girlPoint.posX)
        {
            if (levelNumber != _heroLevel)
                _girlBehaviours[levelNumber] = new ForestBehaviour(_girlObjects, levelNumber, 
                    new ForestPoint(girlPoint.posX, _girlHalfWidth), _forestPos[levelNumber].personageY, _forestPos[levelNumber].personageZ);
            else
                _girlBehaviours[levelNumber] = new ForestBehaviour(_girlObjects, levelNumber, 
                    new ForestPoint(girlPoint.posX, _girlHalfWidth), _forestPos[levelNumber].personageY, 
                    _forestPos[levelNumber].personageZ, true, 0);
        }
    }

    // размещение привиденнии на конкретном уровне
    private static void PlacePoltergeistOnLevel(int levelNumber)
    {
        // Skipped while a level change runs; the points are checked again on later frames.
        if (_changingLevelTime == -1)
        {
            List<ForestPoint> fPoints = _poltergeistPoints[levelNumber];
            for (int i = 0; i < fPoints.Count; i++)
            {
                // The test depth adds the camera's z distance. A point counts as near when it lies
                // at most half a screen beyond the screen edge on its side of the hero.
                Vector3 worldPos = new Vector3(fPoints[i].posX, _forestLevels[levelNumber][0].endY + _forestPos[levelNumber].personageY,
                    _forestLevels[levelNumber][0].endZ + _forestPos[levelNumber].personageZ + Mathf.Abs(World._gameCamera._posZ));
                Vector3 screenPos = World._gameCamera._camera.WorldToScreenPoint(worldPos);
                float screenPos1 = screenPos.x;
                float screenPos2 = screenPos.x - Screen.width;
                if (fPoints[i].posX < World._hero._posX && screenPos1 > -_layerPixelsThreshold ||
                    World._hero._posX < fPoints[i].posX && screenPos2 < _layerPixelsThreshold)
                {
                    // Destroy leaves the field set, but Unity compares a destroyed object equal to
                    // null, so a dropped poltergeist can be created again when the hero comes
                    // back.
                    if (fPoints[i].fObject.obj == null)
                    {
                        // ForestPoint is a struct: the copy is changed and written back so the
                        // list keeps the new object.
                        ForestPoint p = fPoints[i];
                        p.CreatePoltergeistObject(levelNumber);
                        fPoints[i] = p;
                    }
                }
                else
                {
                    // A point out of range loses its behaviour, found by object reference, and its
                    // object.
                    for (int j = 0; j < _poltergeistBehaviours[levelNumber].Count; j++)
                    {
                        ForestBehaviour pPoint = _poltergeistBehaviours[levelNumber][j];
                        if (pPoint.point.fObject.obj == fPoints[i].fObject.obj)
                        {
                            _poltergeistBehaviours[levelNumber].RemoveAt(j);
                            break;
                        }
                    }

                    UnityEngine.Object.Destroy(fPoints[i].fObject.obj);
                }
            }

            _poltergeistPoints[levelNumber] = fPoints;
        }
    }

    // перерасчёт точек появления домики на конкретном уровне
    private static void RefreshHousesDistance()
    {
        // Regenerates house points around the new window for the hero's level and the two below
        // it, with matching real levels. Clearing the cache makes every point be drawn anew.
        _housePointsX1 = _housePointsX - _housesHalfDistance;
        _housePointsX2 = _housePointsX + _housesHalfDistance;

        int prevLevelNumber = _heroLevel - 1;
        int prev2LevelNumber = _heroLevel - 2;
        if (prevLevelNumber < 1)
            prevLevelNumber += _levelsCount;
        if (prev2LevelNumber < 1)
            prev2LevelNumber += _levelsCount;

        _housePoints[1] = new List<ForestPoint>();
        _housePoints[2] = new List<ForestPoint>();
        _housePoints[3] = new List<ForestPoint>();
        _housePoints[4] = new List<ForestPoint>();
        _realHousePoints.Clear();

        DefineHousePoints(_heroLevel, _realLevel);
        DefineHousePoints(prevLevelNumber, _realLevel - 1);
        DefineHousePoints(prev2LevelNumber, _realLevel - 2);
    }

    // перерасчёт точек появления девушке на конкретном уровне
    private static void RefreshGirlsDistance()
    {
        // Same regeneration for girls around their new window.
        _girlPointsX1 = _girlPointsX - _girlsHalfDistance;
        _girlPointsX2 = _girlPointsX + _girlsHalfDistance;

        int prevLevelNumber = _heroLevel - 1;
        int prev2LevelNumber = _heroLevel - 2;
        if (prevLevelNumber < 1)
            prevLevelNumber += _levelsCount;
        if (prev2LevelNumber < 1)
            prev2LevelNumber += _levelsCount;

        _girlPoints[1] = new List<ForestPoint>();
        _girlPoints[2] = new List<ForestPoint>();
        _girlPoints[3] = new List<ForestPoint>();
        _girlPoints[4] = new List<ForestPoint>();
        _realGirlPoints.Clear();

        DefineGirlPoints(_heroLevel, _realLevel);
        DefineGirlPoints(prevLevelNumber, _realLevel - 1);
        DefineGirlPoints(prev2LevelNumber, _realLevel - 2);
    }

    // перерасчёт точек появления привиденнии на конкретном уровне
    private static void RefreshPoltergeistsDistance()
    {
        // Same regeneration for poltergeists. Their existing objects are destroyed first, before
        // the point lists that reference them are cleared.
        _poltergeistPointsX1 = _poltergeistPointsX - _poltergeistsHalfDistance;
        _poltergeistPointsX2 = _poltergeistPointsX + _poltergeistsHalfDistance;

        int prevLevelNumber = _heroLevel - 1;
        int prev2LevelNumber = _heroLevel - 2;
        if (prevLevelNumber < 1)
            prevLevelNumber += _levelsCount;
        if (prev2LevelNumber < 1)
            prev2LevelNumber += _levelsCount;

        _poltergeistPoints[1] = new List<ForestPoint>();
        _poltergeistPoints[2] = new List<ForestPoint>();
        _poltergeistPoints[3] = new List<ForestPoint>();
        _poltergeistPoints[4] = new List<ForestPoint>();
        foreach (List<ForestPoint> fPoints in _realPoltergeistPoints.Values)
            foreach (ForestPoint p in fPoints)
                UnityEngine.Object.Destroy(p.fObject.obj);
        _realPoltergeistPoints.Clear();

        DefinePoltergeistPoints(_heroLevel, _realLevel);
        DefinePoltergeistPoints(prevLevelNumber, _realLevel - 1);
        DefinePoltergeistPoints(prev2LevelNumber, _realLevel - 2);
    }

    // проверка того, находится ли герой в сегменте, где возможна смена уровней
    private static bool CheckVerPassage(int levelNumber)
    {
        // можно ли менять уровни
        if (!_credits && CheckIfHouseIsNear(levelNumber))
        {
            return false;
        }
        // The hero's offset from the tree-layer strip must lie in a pass segment, ends included.
        // With x1 = -22 on level 1, the hero at -21 has offset 1 and may pass; at -20, offset 2,
        // he may not.
        ForestLayer firstLayer = _forestLevels[levelNumber][1];
        float distFromHeroToLeftSide = World._hero._posX - firstLayer.x1;
        foreach (Vector2 p in _levelPassSegments[levelNumber])
        {
            if (p.x <= distFromHeroToLeftSide && distFromHeroToLeftSide <= p.y)
                return true;
        }
        return false;
    }

    /// <summary>
    /// True when the hero's x lies inside a house segment, posX ± 3.5, on the given level. Update
    /// uses it to allow entering a house, CheckVerPassage to block passing.
    /// </summary>
    public static bool CheckIfHouseIsNear(int levelNumber)
    {
        foreach (ForestPoint p in _housePoints[levelNumber])
        {
            if (p.segment.x <= World._hero._posX && World._hero._posX <= p.segment.y)
                return true;
        }
        return false;
    }

    // при перемотке уровней, если герой окажется в неразрешённом сегменте, то необходимо
    // установить ближайшую точку в разрешённый
    private static float GetNearestSpareLevelPoint(int levelNumber)
    {
        // Returns a world x inside a pass segment for the hero after a backward move. In the
        // standard case it stays -1 when no segment end qualifies.
        float nearestSpareLevelPoint = -1;
        float distanceToHero = int.MaxValue;

        float segmentMinX, segmentMaxX;

        // The forbidden range is the nearest house segment widened by 0.6 on each side. In
        // credits, min 1 and max -1 make it empty, so the standard case runs and no end is
        // excluded.
        if (!_credits)
        {
            ForestPoint nearestHouse = GetNearestForestPoint(World._hero._posX, _housePoints[levelNumber]);
            segmentMinX = nearestHouse.segment.x - _heroHouseOffset;
            segmentMaxX = nearestHouse.segment.y + _heroHouseOffset;
        }
        else
        {
            segmentMinX = 1;
            segmentMaxX = -1;
        }

        // если герой случайно закрылся... (досадный, однако, возможный казус)
        if (segmentMinX <= World._hero._posX && World._hero._posX <= segmentMaxX)
        {
            // The hero is inside the forbidden range. The left edge is tried first, used as is if
            // it lies in a pass segment, otherwise replaced by the end of the nearest segment to
            // its left. The right edge is handled the same way toward the right, and wins only if
            // the hero is closer to it.
            float value = Mathf.Abs(World._hero._posX - segmentMinX);
            if (value < distanceToHero)
            {
                float point = segmentMinX - _forestLevels[levelNumber][1].x1;
                if (CheckPointInSegmentsList(point, _levelPassSegments[levelNumber]))
                    nearestSpareLevelPoint = point;
                else
                {
                    nearestSpareLevelPoint = GetNearestPoint(point, _levelPassSegments[levelNumber], "right");
                    if (nearestSpareLevelPoint == _forestLevels[levelNumber][1].width)
                    {
                        nearestSpareLevelPoint += _levelPassSegments[levelNumber][0].y;
                    }
                }
                nearestSpareLevelPoint += _forestLevels[levelNumber][1].x1;
                distanceToHero = value;
            }

            value = Mathf.Abs(World._hero._posX - segmentMaxX);
            if (value < distanceToHero)
            {
                float point = segmentMaxX - _forestLevels[levelNumber][1].x1;
                if (CheckPointInSegmentsList(point, _levelPassSegments[levelNumber]))
                    nearestSpareLevelPoint = point;
                else
                {
                    nearestSpareLevelPoint = GetNearestPoint(point, _levelPassSegments[levelNumber], "left");
                    if (nearestSpareLevelPoint == 0)
                    {
                        nearestSpareLevelPoint = -1 * (_forestLevels[levelNumber][1].width - 
                            _levelPassSegments[levelNumber][_levelPassSegments[levelNumber].Count - 1].x);
                    }
                }
                nearestSpareLevelPoint += _forestLevels[levelNumber][1].x1;
                distanceToHero = value;
            }
        }
        // стандартный случай
        else
        {
            // Standard case: the start or end of any pass segment nearest the hero, skipping ends
            // inside the forbidden range.
            float worldPos = World._hero._posX - _forestLevels[levelNumber][1].x1;
            foreach (Vector2 segment in _levelPassSegments[levelNumber])
            {
                float value = Mathf.Abs(worldPos - segment.x);
                if (value < distanceToHero)
                {
                    float levelpoint = segment.x + _forestLevels[levelNumber][1].x1;
                    if (levelpoint < segmentMinX || segmentMaxX < levelpoint)
                    {
                        nearestSpareLevelPoint = levelpoint;
                        distanceToHero = value;
                    }
                }
                value = Mathf.Abs(worldPos - segment.y);
                if (value < distanceToHero)
                {
                    float levelpoint = segment.y + _forestLevels[levelNumber][1].x1;
                    if (levelpoint < segmentMinX || segmentMaxX < levelpoint)
                    {
                        nearestSpareLevelPoint = levelpoint;
                        distanceToHero = value;
                    }
                }
            }
        }

        return nearestSpareLevelPoint;
    }

    // поиск левой или правой ближайшей точки к позиции героя
    private static float GetNearestPoint(float point, List<Vector2> segments, String side)
    {
        // 'left' returns the nearest segment start at or after point, 'right' the nearest segment
        // end at or before it; with no match, point comes back unchanged. For segments (0, 1.5)
        // and (3.8, 5.4) and point 2, 'left' gives 3.8 and 'right' gives 1.5.
        float newPoint = point;
        float minDistanceToHero = int.MaxValue;
        foreach (Vector2 seg in segments)
        {
            if (side == "left" && seg.x >= point)
            {
                float value = Mathf.Abs(point - seg.x);
                if (value < minDistanceToHero)
                {
                    newPoint = seg.x;
                    minDistanceToHero = value;
                }
            }
            else if (side == "right" && seg.y <= point)
            {
                float value = Mathf.Abs(point - seg.y);
                if (value < minDistanceToHero)
                {
                    newPoint = seg.y;
                    minDistanceToHero = value;
                }
            }
        }
        return newPoint;
    }

    // поиск ближайшей позиции герою из сегментов forestpoint
    private static ForestPoint GetNearestForestPoint(float point, List<ForestPoint> points)
    {
        // Distance is measured to either end of each point's segment, and ties keep the earlier
        // point. With an empty list the result is a zero-width point at the query position.
        ForestPoint newPoint = new ForestPoint(point, 0);
        float minDistanceToHero = int.MaxValue;

        foreach (ForestPoint fPoint in points)
        {
            float value = Mathf.Abs(point - fPoint.segment.x);
            if (value < minDistanceToHero)
            {
                newPoint = fPoint;
                minDistanceToHero = value;
            }
            value = Mathf.Abs(point - fPoint.segment.y);
            if (value < minDistanceToHero)
            {
                newPoint = fPoint;
                minDistanceToHero = value;
            }
        }
        return newPoint;
    }

    // проверка, попадает ли точка "позиция героя" в один из сегментов
    private static bool CheckPointInSegmentsList(float point, List<Vector2> segments)
    {
        // Segment ends are excluded here, unlike in CheckVerPassage.
        foreach (Vector2 segment in segments)
        {
            if (segment.x < point && point < segment.y)
                return true;
        }
        return false;
    }

    // проверка, попадает ли точка "позиция героя" в один из сегментов (с нумерацией)
    private static int FindSegmentIndexOfPoint(float point, List<Vector2> segments)
    {
        // Index of the first segment that strictly contains point, or -1.
        for (int i = 0; i < segments.Count; i++)
        {
            if (segments[i].x < point && point < segments[i].y)
                return i;
        }
        return -1;
    }

    // убрать все объекты, связанные с людьми
    private static void DisableGirls()
    {
        // Turns girls off for the rest of this forest. Their objects are destroyed and their
        // dictionaries replaced with empty ones, so the girl code in Update and ChangeLevel,
        // guarded by _girlsEnabled or by dictionary counts, no longer runs.
        _girlsEnabled = false;
        _girlPoints[1] = new List<ForestPoint>();
        _girlPoints[2] = new List<ForestPoint>();
        _girlPoints[3] = new List<ForestPoint>();
        _girlPoints[4] = new List<ForestPoint>();

        foreach (var girlObject in _girlObjects)
        {
            UnityEngine.Object.Destroy(girlObject.Value.transform.gameObject);
        }
        _girlObjects = new Dictionary<int, ForestObject>();
        _girlBehaviours = new Dictionary<int, ForestBehaviour>();
    }

    // проверка, герой рядом с домом
    public static bool CheckIfHouseIsNearHero()
    {
        // True when the house shown on the hero's level is closer than 7 to the hero's x, measured
        // from its centre rather than its segment.
        ForestBehaviour b = _houseBehaviours[_heroLevel];
        if (Mathf.Abs(b.point.posX - World._hero._posX) < _housePersonageInterval)
            return true;
        return false;
    }
}
