// The host's part, which Unity plays for these components: one scene built in code as a user would
// set it up in the editor, the frames run through the stand-in engine's loop, and the calls that game
// code and the editor make. Each line printed is computed by the components from this scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GardeVik.Rendering;
using GardeVik.Splashscreens;
using UnityEngine;

// Every root made by Make is collected here, so the whole scene can be activated in one pass once
// it is built.
var roots = new List<GameObject>();
// A GameObject made with a parent is left active itself and is not added to roots. It stays
// inactive in hierarchy only because its root is inactive.
GameObject Make(string name, Transform parent = null)
{
	// Roots stay inactive until the scene is loaded whole, so every OnEnable sees its settings.
	var gameObject = new GameObject(name);
	if (parent == null) { gameObject.SetActive(false); roots.Add(gameObject); }
	// With worldPositionStays false, the child keeps its zero local position and identity local
	// rotation, so it starts at its parent's origin. For a root, the parent stays null.
	gameObject.transform.SetParent(parent, false);
	return gameObject;
}
// The root is still inactive when the point is disabled, so no OnDisable is sent. Activating the
// root later skips disabled behaviours, so the point stays out of CameraFocalPoint's list of
// enabled points until some code enables it.
CameraFocalPoint Focus(PixelCameraShot shot, string name, Vector3 localPosition)
{
	var focus = Make(name, shot.transform).AddComponent<CameraFocalPoint>();
	focus.transform.localPosition = localPosition;
	focus.enabled = false;
	return focus;
}
// Calls the single instance method whose ContextMenu attribute has the given menu item, with no
// arguments, as the editor menu does. Single throws when no method, or more than one, carries that
// item.
void ContextMenu(object target, string item) => target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
	.Single(m => m.GetCustomAttribute<UnityEngine.ContextMenu>()?.menuItem == item).Invoke(target, null);
// Prints submesh 0 of a mesh as its topology followed by its indices joined by commas.
string Indices(Mesh mesh) => $"{mesh.GetTopology(0)} [{string.Join(",", mesh.GetIndices(0))}]";

// Set before any root is activated, so every component can read this screen size from its first
// message on.
Screen.SetResolution(1920, 1080, true);

var spinShot = Make("Spinner Shot").AddComponent<PixelCameraShot>();
spinShot.gameObject.AddComponent<PixelCameraShotSpinner>();
spinShot.transform.position = new Vector3(0, 0, -10);
spinShot.DisplayCursor = true;
// The shot has no rotation or scale, so Player sits at world (0, 0, -10) + (1, 0.5, 0) = (1, 0.5,
// -10).
Focus(spinShot, "Player", new Vector3(1, 0.5f, 0));
var roomShot = Make("Room Shot").AddComponent<PixelCameraShot>();
roomShot.transform.position = new Vector3(20, 0, -10);
roomShot.RestrictMovement = true;
roomShot.RestrictRange    = new Vector2(2, 1);
// By the same sum from (20, 0, -10), Door lands at world (23, 0, -10).
Focus(roomShot, "Door", new Vector3(3, 0, 0));

var camera = Make("Main Camera").AddComponent<Camera>();
camera.orthographic = true;
var pixelCamera = camera.gameObject.AddComponent<PixelCamera>();
pixelCamera.BlitterMat  = new Material(new Shader("PixelBlitter"));
pixelCamera.Cursor      = new Sprite("Cursor");
pixelCamera.CursorColor = Color.white;
pixelCamera.CursorQuantizeDirections = 8;
pixelCamera.DefaultShot = spinShot;

// The shader name PixelLine is what the lines report later uses to pick line draws out of all mesh
// draws.
Make("Line Helper").AddComponent<PixelLineHelper>().LineMaterial = new Material(new Shader("PixelLine"));
var ring = Make("Ring").AddComponent<PixelLineRendererCircle>();
ring.Radius = 2;
var posts = Enumerable.Range(0, 4).Select(i => Make("Post " + i).transform).ToArray();
// i % 2 lifts every odd post by one, so the posts land at (0,0,0), (1,1,0), (2,0,0) and (3,1,0).
for (var i = 0; i < posts.Length; i++) posts[i].position = new Vector3(i, i % 2, 0);
var path = Make("Fence").AddComponent<PixelLineRendererPointList>();
// The null entry sits between the second and third post, so the fence report shows what is drawn
// around a gap in the list.
path.Transforms = new[] { posts[0], posts[1], null, posts[2], posts[3] };

var circle = Make("Circle").AddComponent<PixelCircle>();
var points = Make("Stars").AddComponent<PixelPoints>();
points.Points = new List<Vector3> { new Vector3(0, 2, 0), new Vector3(1, 3, 0), new Vector3(2, 2, 0) };
points.Lines  = false;
var vine = Make("Vine").AddComponent<PixelVine>();
vine.PointA = posts[0];
vine.PointB = posts[2];
// Five vertices run from posts[0] at (0,0,0) to posts[2] at (2,0,0). The report reads vertices[2],
// the middle of indices 0..4.
vine.VertexCount = 5;
var chain = Make("Chain").AddComponent<PixelTransforms>();
// A list copy of the same five entries, null included, so the chain meets the same gap as the
// fence.
chain.Transforms = path.Transforms.ToList();

var sparks = Make("Sparks").AddComponent<PixelParticleRenderer>();
sparks.Material = new Material(new Shader("PixelParticles"));
var system = sparks.GetComponent<ParticleSystem>();
// Set before SetParticles, which keeps Min(size, maxParticles) = Min(2, 4) = 2 particles at the
// moment it is called.
system.maxParticles    = 4;
system.simulationSpace = ParticleSystemSimulationSpace.World;
system.SetParticles(new[]
{
	new ParticleSystem.Particle { position = new Vector3(1, 1, 0), velocity = new Vector3(0, 5, 0), startColor = Color.red },
	new ParticleSystem.Particle { position = new Vector3(2, 1, 0), velocity = new Vector3(5, 0, 0), startColor = Color.white },
}, 2);

var boat = Make("Boat").transform;
boat.position = new Vector3(20.33f, 0.51f, 0);
boat.rotation = Quaternion.Euler(10, 100, 50);
// Hull has zero local offset and identity local rotation, so it shares the Boat's position and
// rotation until a component moves it. The report prints both so they can be compared.
var hull = Make("Hull", boat);
hull.AddComponent<MeshRenderer>();
hull.AddComponent<QuantizedRenderer>();

var walk = ScriptableObject.CreateInstance<MeshAnimation>();
// Only indices 0..2 exist, yet the report asks for frames 0 to 4, two past the end of the array.
walk.Frames = Enumerable.Range(1, 3).Select(i => new MeshAnimation.Frame { Mesh = new Mesh { name = "Walk " + i } }).ToArray();

var splashCamera = Make("Splash Camera").AddComponent<Camera>();
splashCamera.cullingMask = 0;
var sting    = splashCamera.gameObject.AddComponent<AudioSource>();
var colorize = splashCamera.gameObject.AddComponent<CircleColorize>();
colorize.Shader         = new Shader("CircleColorize");
colorize.WaitForStinger = sting;
var after  = splashCamera.gameObject.AddComponent<ExecuteAfterFrames>();
var firings = new List<int>();
// Each firing records the frame count at that moment, so the report lists the frames on which the
// event ran.
after.OnAfterFrames.AddListener(() => firings.Add(Time.frameCount));

Application.isPlaying = true;
// Roots are activated in creation order. Each root sends OnEnable to its enabled behaviours and to
// those of its active children, which skips the disabled focal points.
foreach (var root in roots) root.SetActive(true);
var reveal = new SortedDictionary<int, float>();
// Sections are keyed by number, and SortedDictionary prints them in key order whatever order they
// are filled in. That is why the editor results can be appended to section 4 near the end.
var report = new SortedDictionary<int, string>();
// Taken before any frame runs. The last report line prints it as the frame at which Start ran.
var firstFrame = Time.frameCount + 1;
void Play(int frames)
{
	for (var i = 0; i < frames; i++)
	{
		// When the count reads 5 before a frame runs, the stinger's playback clock starts from the
		// current time since level load.
		if (Time.frameCount == 5) sting.Play();
		PlayerLoop.RunFrame(1.0f / 60.0f);
		// The null check skips blits with no material. Single then throws unless the frame just
		// run left exactly one blit drawn with the CircleColorize shader.
		reveal[Time.frameCount] = Graphics.blits.Single(b => b.material?.shader == colorize.Shader).material.properties.Get<float>("RevealAmount");
	}
}

Play(10);
for (var i = 0; i < 20; i++)
{
	// The same cursor push is fed before each of the 20 frames.
	pixelCamera.ControlCursor(new Vector2(1, 0.35f));
	Play(1);
}
var frameBuffer = pixelCamera.PixCam.targetTexture;
// The first blit that reads PixCam's target texture; its material supplies the shader name and
// Zoom printed below.
var blit = Graphics.blits.First(b => b.source == frameBuffer);
report[1] = ($"PixelCamera: PixCam renders {frameBuffer.width}x{frameBuffer.height} into FrameBuffer, created {frameBuffer.IsCreated()}, at {pixelCamera.PixCam.transform.position}; " +
	$"blit through {blit.material.shader.name} with Zoom {blit.material.properties.Get<float>("Zoom")}; culling mask restored to {camera.cullingMask}");
// Single expects exactly one SpriteRenderer under SpriteHelper.Instance at this point and throws
// otherwise.
var cursor = SpriteHelper.Instance.GetComponentsInChildren<SpriteRenderer>().Single();
report[3] = ($"cursor: CursorPosition {pixelCamera.CursorPosition} (one of {pixelCamera.CursorQuantizeDirections} directions), world {pixelCamera.CursorPositionWorld}, ray {pixelCamera.CursorRay.direction}; " +
	$"{cursor.sprite.name} drawn at {cursor.transform.position} with alpha {cursor.color.a}");
// Captured now, because the current shot changes on the next call.
var (spinRotation, spinTime) = (pixelCamera.Rotation, Time.timeSinceLevelLoad);

pixelCamera.SetCameraShot(roomShot);
// Read straight after SetCameraShot and before any frame runs, so it shows only what the call
// itself changed.
report[2] = ($"shots: {pixelCamera.CameraShot.name} set, Player focus enabled {spinShot.GetComponentsInChildren<CameraFocalPoint>()[0].enabled}, " +
	$"Door focus enabled {roomShot.GetComponentsInChildren<CameraFocalPoint>()[0].enabled}; camera moved to {camera.transform.position}, zoom {pixelCamera.Zoom}");
Play(1);
report[4] = ($"PixelCameraShot: spinner turned Rotation to {spinRotation:0.##} at {spinTime:0.##} s; Room Shot at {roomShot.transform.position} holds the camera in its range {roomShot.RestrictRange}: {camera.transform.position}");

var lines = Graphics.meshDraws.Where(d => d.material.shader.name == "PixelLine").ToList();
string Segment(Graphics.MeshDraw d) => $"{(Vector3)Seg(d, "_From")}->{(Vector3)Seg(d, "_To")}";
Vector3 Seg(Graphics.MeshDraw d, string end) { var v = d.properties.Get<Vector4>(end); return new Vector3(v.x, v.y, v.z); }
// The first ring.VertexCount line draws are taken as the ring's and skipped. Whatever follows is
// printed as the fence.
report[5] = ($"lines: {lines.Count} quads drawn; ring starts {Segment(lines[0])}; fence, missing post skipped: {string.Join(", ", lines.Skip(ring.VertexCount).Select(Segment))}");
report[6] = ($"meshes: circle {circle.GetComponent<MeshFilter>().sharedMesh.vertexCount} vertices {Indices(circle.GetComponent<MeshFilter>().sharedMesh)}; stars {Indices(points.GetComponent<MeshFilter>().sharedMesh)}; " +
	$"vine middle {vine.GetComponent<MeshFilter>().sharedMesh.vertices[2]}; chain {Indices(chain.GetComponent<MeshFilter>().sharedMesh)}");
// Single requires that exactly one mesh draw uses the sparks material.
var sparkMesh = Graphics.meshDraws.Single(d => d.material == sparks.Material).mesh;
report[7] = ($"particles: built-in renderer enabled {sparks.GetComponent<ParticleSystemRenderer>().enabled}; {Indices(sparkMesh)} over {string.Join(" ", sparkMesh.vertices)}");
report[8] = ($"QuantizedRenderer: Hull angles {hull.transform.eulerAngles}, position {hull.transform.position} (Boat at {boat.position})");

SpriteHelper.DrawSprite(new Sprite("Coin"), new Vector3(1, 1, 0));
SpriteHelper.DrawSprite(new Sprite("Gem"), new Vector3(2, 1, 0), Color.red);
// Captured before the frame runs. After Play, the children are counted again for comparison.
var shown = SpriteHelper.Instance.GetComponentsInChildren<SpriteRenderer>();
Play(1);
report[9] = ($"SpriteHelper: {string.Join(", ", shown.Select(s => $"{s.sprite.name} order {s.sortingOrder}"))}; next frame shows {SpriteHelper.Instance.GetComponentsInChildren<SpriteRenderer>().Length}");
report[10] = ($"MeshAnimation: {walk.FrameCount} frames, frames 0..4 are {string.Join(", ", Enumerable.Range(0, 5).Select(i => walk.GetFrame(i).Mesh.name))}");

ContextMenu(spinShot, "Copy From Camera");
ContextMenu(spinShot, "Apply to Camera");
report[4] += ($"; editor: Copy From Camera moved Spinner Shot to {spinShot.transform.position} (Player stays at {spinShot.GetComponentsInChildren<CameraFocalPoint>()[0].transform.position}); " +
	$"Apply to Camera made it the shot: {pixelCamera.CameraShot.name}, orthographic size {camera.orthographicSize}");

// Runs until the frame count reaches 120, if each frame adds one. reveal must then hold frames 60
// to 100, or the lookups below throw.
Play(120 - Time.frameCount);
report[11] = ($"CircleColorize: RevealAmount {string.Join(", ", new[] { 60, 70, 80, 90, 100 }.Select(f => $"{reveal[f]:0.00} at frame {f}"))}");
report[12] = $"ExecuteAfterFrames: OnAfterFrames fired at frames [{string.Join(",", firings)}] of {Time.frameCount}, waiting {after.WaitFrames} frames after Start at frame {firstFrame}";
// The key is right-aligned to two characters so that sections 1 to 12 line up.
foreach (var line in report) Console.WriteLine($"{line.Key,2} {line.Value}");
