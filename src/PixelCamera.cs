/*
 * Renders the scene at low resolution through a second camera, PixCam, into a temporary render
 * texture, then blits that texture to the screen, optionally through a material that zooms and
 * rotates it. OnPreCull copies the attached camera onto PixCam, sizes the buffer, adds shake,
 * snaps PixCam to whole texels and renders it. It then zeroes the attached camera's culling mask
 * so that camera draws nothing itself, and OnRenderImage blits the buffer and restores the mask.
 * During play, LateUpdate moves the camera according to the active camera shot, which is the
 * highest filled entry of eight layers, and draws the cursor sprite. SetCameraShot changes a layer
 * unless a start/end lock counter is above zero.
 */
using System;
using UnityEngine;

namespace GardeVik.Rendering {
[ExecuteInEditMode, RequireComponent(typeof(Camera))] public class PixelCamera : MonoBehaviour {
		  Camera attachedCamera;
	[Header("Isometric Angles: 30deg, 19.5deg, etc.")]
	public Camera PixCam;
	public  bool VisualizeInEditMode = true;
	public  bool Quantize 			 = true;
	public  bool Smooth;
	[Range(   1,   100)] public int   QuantizePixelsZ = 1;
	[Range(   1,   480)] public int   Resolution = 240;
	[Range(   1,   100)] public float Zoom 		 = 1.0f;
	[Range(- 45,    45)] public float Rotation;

	                              internal RenderTexture FrameBuffer;
	                              public Material 	   BlitterMat;
	                              public   FilterMode  filterMode;
	[Range(0.1f,   100)] public float LookSpeed  			= 10.0f;
	[Range(0.1f,   100)] public float CursorSpeed 			= 3.0f;
	[Range(0.0f,   100)] public float FollowSpeed 			= 1.0f;
	[Range(0.0f,   1.0f)] public float WobbleRadius 		= 0.1f;
	[Range(0.0f,   1.0f)] public float WobbleSpeed 			= 0.25f;
	[Range(0.1f,    30)] public float ShakeSpeed  			= 15;
	[Range(0.0f,    10)] public float ShakeRadius 			= 1.0f;
	[Range(0.1f,    30)] public float ShakeRotationSpeed 	= 15.0f;
	[Range(0.0f,    45)] public float ShakeRotation  		= 5.0f;
	[Range(0.0f,   1.0f)] public float Shake 				= 0.0f;
	[Range(0.0f,    30)] public float CursorTimeout			= 7.0f;
	[Range(0.0f,     5)] public float CursorTimeoutFadeDuration = 2.0f;

	public    bool   DiagonalPixels;
	public enum AntiAliasingMode { None, x2, x4, x8 }
	public    AntiAliasingMode AntiAliasing;
	public    Sprite Cursor;
	public    Color  CursorColor;
	[Range(0, 32)] public int CursorQuantizeDirections;
	public    PixelCameraShot DefaultShot;
	           /// <summary>
	           /// Nesting count kept by LockCameraShotsStart and LockCameraShotsEnd; while it is
	           /// above zero, SetCameraShot ignores every call.
	           /// </summary>
	           int lockCameraShotsCounter = 0;

	[NonSerialized] public Vector2 CursorPosition;
	/// <summary>
	/// Seconds since the cursor last moved while the shot displays it; CursorOpacity fades from
	/// this.
	/// </summary>
	float cursorTimer = 0.0f;
	/// <summary>
	/// Eased cursor offset in shot-local space; every shot change resets it to zero.
	/// </summary>
	Vector2 currentScrollPosition = Vector2.zero;

	/// <summary>
	/// The attached camera's real mask, saved in OnPreCull before it is zeroed and put back in
	/// OnRenderImage.
	/// </summary>
	LayerMask cullingMask;
	ShaderProperty CameraScrollProp    = new ShaderProperty("CameraScroll");
	ShaderProperty OffsetFracProp      = new ShaderProperty("OffsetFrac");
	ShaderProperty ZoomProp            = new ShaderProperty("Zoom");
	ShaderProperty RotationMatrixProp  = new ShaderProperty("RotationMatrix");

	float orthographicSize = 1.0f;
	float fieldOfView      = 55.0f;

	/// <summary>
	/// Set by ControlCursor when the last input had no X part; CursorPositionWorld then snaps that
	/// axis to the pixel grid.
	/// </summary>
	bool quantizeCursorX;
	bool quantizeCursorY;

	const int maxCameraShotLayer = 8;
	/// <summary>
	/// Indexed by layer; the highest non-null entry is the active CameraShot.
	/// </summary>
	PixelCameraShot[] layeredCameraShots = new PixelCameraShot[maxCameraShotLayer];

	/// <summary>
	/// The part of a pixel that snapping removed, in pixel units, sent to the blit material; it
	/// stays zero unless Smooth is set.
	/// </summary>
	Vector3 scrollFrac = Vector3.zero;

	bool ShouldApply {
		get {
			return Application.isPlaying || VisualizeInEditMode;
		}
	}

	public Camera AttachedCamera {
		get {
			if (attachedCamera == null) {
				attachedCamera = GetComponent<Camera>();
			}
			return attachedCamera;
		}
	}

	/// <summary>
	/// Full opacity until cursorTimer passes CursorTimeout, then a linear fade over
	/// CursorTimeoutFadeDuration; with timeout 7 and fade 2, a timer of 8 gives 0.5.
	/// </summary>
	float CursorOpacity {
		get {
			if (CursorTimeout <= 0.0f) return 1.0f;
			return 1.0f - Mathf.Clamp01((cursorTimer - CursorTimeout) / CursorTimeoutFadeDuration);
		}
	}

	/// <summary>
	/// Moves the cursor by the input times CursorSpeed and frame time, divided by Zoom so the
	/// movement shrinks when zoomed in; any nonzero input restarts the fade timer.
	/// </summary>
	public void ControlCursor(Vector2 amount) {
		if (amount != Vector2.zero) {
			cursorTimer = 0.0f;
		}

		// Turns the input toward the nearest of N evenly spaced directions and keeps its length;
		// with 8 directions the step is 45 degrees, so input at 30 degrees becomes 45.
		if (CursorQuantizeDirections > 0) {
			var directionUnit = 360.0f/CursorQuantizeDirections;

			// Vector2.Angle only gives 0 to 180, so a negative y is mirrored to get the full 0 to
			// 360 range.
			var theta = Vector2.Angle(Vector2.right, amount);
			if (amount.y < 0.0f) {
				theta = 360.0f - theta;
			}
			theta = (Mathf.Round(theta / directionUnit)*directionUnit) * Mathf.Deg2Rad;
			amount = new Vector2(Mathf.Cos(theta), Mathf.Sin(theta)) * amount.magnitude;

			// Cos and Sin of angles such as 90 degrees leave tiny leftovers; clearing them lets
			// the axis checks below see the axis as unused.
			const float epsilon = 0.01f;
			if (Mathf.Abs(amount.x) < epsilon) amount.x = 0.0f;
			if (Mathf.Abs(amount.y) < epsilon) amount.y = 0.0f;
		}

		quantizeCursorX = amount.x == 0.0f;
		quantizeCursorY = amount.y == 0.0f;

		CursorPosition += amount * Mathf.Max(0.0f, Time.deltaTime*CursorSpeed / Zoom);
		// A restricted shot clamps the cursor to a RestrictRange-sized box centered on the origin.
		if (CameraShot != null && CameraShot.RestrictMovement) {
			CursorPosition.x = Mathf.Clamp(CursorPosition.x, -CameraShot.RestrictRange.x / 2.0f, CameraShot.RestrictRange.x / 2.0f);
			CursorPosition.y = Mathf.Clamp(CursorPosition.y, -CameraShot.RestrictRange.y / 2.0f, CameraShot.RestrictRange.y / 2.0f);
		}
	}
	public void ResetCursor() {
		CursorPosition = Vector3.zero;
	}
	/// <summary>
	/// This getter also writes back: on each marked axis the stored CursorPosition snaps to a
	/// multiple of u, the diagonal size of one buffer pixel (u 0.1, x 0.26 gives floor(3.1) = 3, so
	/// 0.3). The moving axis is snapped only in the returned point, so the stored value keeps
	/// gathering fractional movement. The point sits at local z 1 of the shot's transform, or of
	/// this one's when there is no shot.
	/// </summary>
	public Vector3 CursorPositionWorld {
		get {
			var t = (CameraShot != null)? CameraShot.transform : this.transform;
			var u = new Vector2(PixUnitX, PixUnitY).magnitude;
			if (quantizeCursorX) {
				CursorPosition.x = (Mathf.Floor(CursorPosition.x/u + 0.5f))*u;
			}
			if (quantizeCursorY) {
				CursorPosition.y = (Mathf.Floor(CursorPosition.y/u + 0.5f))*u;
			}
			var p = new Vector3(CursorPosition.x, CursorPosition.y, 1.0f);
			if (quantizeCursorX) {
				p.y = (Mathf.Floor(p.y/u + 0.5f))*u;
			}
			if (quantizeCursorY) {
				p.x = (Mathf.Floor(p.x/u + 0.5f))*u;
			}
			return t.TransformPoint(p);
		}
	}
	public Ray CursorRay {
		get {
			return new Ray(CursorPositionWorld, this.transform.forward);
		}
	}
	/// <summary>
	/// Factor by which the padded buffer exceeds the unpadded one, used by the blit zoom; padding 2
	/// with a longest side of 240 gives 2/240 + 1 ≈ 1.0083.
	/// </summary>
	public float PixZoomRatio {
		get {
			float ratio = (float)PixPadding / Mathf.Max(ResolutionX, ResolutionY) + 1.0f;
			if (DiagonalPixels) {
				var cameraAspect = AttachedCamera.aspect;
				if (cameraAspect < 1.0f) {
					ratio /= cameraAspect;
				}
			}
			return ratio;
		}
	}
	/// <summary>
	/// Extra buffer pixels: 2 when Smooth is set, plus a diagonal margin when DiagonalPixels is
	/// set. For 426 by 240: r = 426·√2 ≈ 602.46, rDiff ≈ 176.46, (240 − 176.46)/√2 ≈ 44.9, which
	/// rounds to 45.
	/// </summary>
	public int PixPadding {
		get {
			int padding = Smooth? 2 : 0;

			if (DiagonalPixels) {
				int longest  = Mathf.Max(ResolutionX, ResolutionY);
				int shortest = Mathf.Min(ResolutionX, ResolutionY);

				var r 			 = new Vector2(longest, longest).magnitude;
				var rDiff  		 = r - longest;
				var diagonalPadding = Mathf.Max(0.0f, shortest - rDiff) / 1.41421f;

				return Mathf.RoundToInt(diagonalPadding) + padding;
			}
			return padding;
		}
	}
	bool IsLandscape {
		get {
			return AttachedCamera.aspect >= 1.0f;
		}
	}
	/// <summary>
	/// Resolution fixes the shorter screen side in pixels and the aspect sets the other side:
	/// Resolution 240 at aspect 1.778 gives 426 by 240, and at aspect 0.5 gives 240 by 480.
	/// </summary>
	public int ResolutionY {
		get {
			return IsLandscape? Resolution : (int)(Resolution / AttachedCamera.aspect);
		}
	}
	public int ResolutionX {
		get {
			return IsLandscape? (int)(ResolutionY*AttachedCamera.aspect) : Resolution;
		}
	}
	/// <summary>
	/// With diagonal pixels the buffer is a square of the longer side, because OnPreCull renders it
	/// turned 45 degrees; padding is added in both modes.
	/// </summary>
	public int PixResolutionX {
		get {
			return ((DiagonalPixels? Mathf.Max(ResolutionX, ResolutionY) : ResolutionX)) + PixPadding;
		}
	}
	public int PixResolutionY {
		get {
			return ((DiagonalPixels? Mathf.Max(ResolutionX, ResolutionY) : ResolutionY)) + PixPadding;
		}
	}
	public float DimensionX {
		get {
			return DimensionY*AttachedCamera.aspect;
		}
	}
	public float DimensionY {
		get {
			return AttachedCamera.orthographicSize * 2.0f;
		}
	}
	/// <summary>
	/// World size of one screen-resolution pixel on the attached camera; PixUnitX and PixUnitY
	/// below give the same for PixCam's buffer.
	/// </summary>
	public float UnitX {
		get {
			return DimensionX / ResolutionX;
		}
	}
	public float UnitY {
		get {
			return DimensionY / ResolutionY;
		}
	}
	public float PixDimensionX {
		get {
			return (PixDimensionY*PixCam.aspect);
		}
	}
	public float PixDimensionY {
		get {
			return PixCam.orthographicSize * 2.0f;
		}
	}
	public float PixUnitX {
		get {
			return PixDimensionX / PixResolutionX;
		}
	}
	public float PixUnitY {
		get {
			return PixDimensionY / PixResolutionY;
		}
	}
	/// <summary>
	/// In portrait the stored size is divided by the aspect, so the half-width equals the stored
	/// value: size 5 at aspect 0.5 gives a half-height of 10. The setter pushes the adjusted value
	/// to the camera at once.
	/// </summary>
	public float OrthographicSize {
		get {
			var size = orthographicSize;
			if (AttachedCamera.aspect < 1.0f) {
				size /= AttachedCamera.aspect;
			}
			return size;
		}
		set {
			orthographicSize = value;
			AttachedCamera.orthographicSize = OrthographicSize;
		}
	}
	public int OrthographicResolution {
		get {
			return (AttachedCamera.aspect < 1.0f)? ResolutionX : ResolutionY;
		}
	}
	/// <summary>
	/// In portrait the field of view is divided by the square root of the aspect and clamped to
	/// 0.01 to 179; 55 at aspect 0.25 becomes 110.
	/// </summary>
	public float FieldOfView {
		get {
			var fov = fieldOfView;
			if (AttachedCamera.aspect < 1.0f) {
				fov /= Mathf.Pow(AttachedCamera.aspect, 0.5f);
			}
			fov = Mathf.Clamp(fov, 0.01f, 179);
			return fov;
		}
		set {
			fieldOfView = value;
			AttachedCamera.fieldOfView = FieldOfView;
		}
	}

	/// <summary>
	/// The search runs from the top layer down, so a shot on layer 2 overrides layer 0 until layer
	/// 2 is cleared.
	/// </summary>
	public PixelCameraShot CameraShot {
		get {
			for (int i = maxCameraShotLayer - 1; i >= 0; --i) {
				var shot = layeredCameraShots[i];
				if (shot != null) return shot;
			}
			return null;
		}
	}

	/// <summary>
	/// Yaw-only rotation facing the camera's forward flattened onto the horizontal plane; when
	/// looking straight up or down it uses the up vector, and identity if that is vertical too.
	/// </summary>
	public Matrix4x4 HorizontalMatrix {
		get {
			var forward = this.transform.forward;
			if (forward.x == 0.0f && forward.z == 0.0f) {
				forward = this.transform.up;
			}
			forward.y = 0.0f;
			if (forward == Vector3.zero) {
				return Matrix4x4.identity;
			}
			return Matrix4x4.TRS(Vector3.zero, Quaternion.LookRotation(forward), Vector3.one);
		}
	}

	public PixelCameraShot GetCameraShot(int layer = 0) {
		if (layer < 0) {
			return null;
		}
		return (layer < maxCameraShotLayer)? layeredCameraShots[layer] : null;
	}

	public void LockCameraShotsStart() {
		lockCameraShotsCounter++;
	}
	public void LockCameraShotsEnd() {
		lockCameraShotsCounter--;
	}

	/// <summary>
	/// Null clears a layer. The active shot is compared before and after the change, so focal
	/// points on the new active shot are enabled and Apply runs only when the visible shot really
	/// changes, not when a layer under a higher one is filled.
	/// </summary>
	public void SetCameraShot(PixelCameraShot newShot, int layer = 0) {
		if (lockCameraShotsCounter > 0) return;
		if (layer < 0 || layer >= maxCameraShotLayer) return;

		var oldCameraShot     = CameraShot;
		var oldShotInSameLayer = GetCameraShot(layer);
		if (oldShotInSameLayer == newShot) return;

		currentScrollPosition = Vector2.zero;
		if (oldShotInSameLayer != null && Application.isPlaying) {
			var focalPoints = oldShotInSameLayer.GetComponentsInChildren<CameraFocalPoint>();
			foreach (var focus in focalPoints) {
				focus.enabled = false;
			}
		}
		layeredCameraShots[layer] = newShot;
		var newCameraShot     = CameraShot;
		if (newCameraShot != null && newCameraShot != oldCameraShot) {
			if (Application.isPlaying) {
				var focalPoints = newCameraShot.GetComponentsInChildren<CameraFocalPoint>();
				foreach (var focus in focalPoints) {
					focus.enabled = true;
				}
			}
			newCameraShot.Apply(this, true);
			// Unless the player is hidden, the camera jumps straight to the center of the
			// focal-point bounds instead of easing there from where it was.
			if (!newCameraShot.HidePlayer) {
				var bounds = CameraFocalPoint.GetLocalBounds(AttachedCamera);
				var center = transform.TransformPoint(bounds.center);
				transform.position = center;
				newCameraShot.UpdateCamera(this);
			}
		}
	}

	/// <summary>
	/// During play, reading the camera's size through the setter stores it as the base size. PixCam
	/// comes from the field, else an object named PixCam, else a new one, and it is disabled so it
	/// renders only when OnPreCull calls Render.
	/// </summary>
	void OnEnable() {
		if (Application.isPlaying) {
			OrthographicSize = AttachedCamera.orthographicSize;
		}

		if (!PixCam) {
			var found = GameObject.Find("PixCam");
			if (!found) {
				found = new GameObject("PixCam");
				PixCam = found.AddComponent<Camera>();
			}

			if (found && !PixCam) {
				PixCam = found.GetComponent<Camera>();
			}
		}
		PixCam.enabled = false;
		if (DefaultShot != null) {
			SetCameraShot(DefaultShot);
		}
	}
	void OnDestroy() {
		if (FrameBuffer) {
			RenderTexture.ReleaseTemporary(FrameBuffer);
		}
	}
	/// <summary>
	/// Floors to a multiple of step: 0.37 with step 0.1 gives 0.3, and −0.37 gives −0.4.
	/// </summary>
	float QuantizeValue(float number, float step) {
		return Mathf.Floor(number/step)*step;
	}
	/// <summary>
	/// Snaps PixCam's position, measured along its own rotated axes, down to whole buffer pixels,
	/// so the image moves in whole-pixel steps; z snaps in steps of QuantizePixelsZ pixels. It then
	/// sends the world origin's position, as a fraction of the view size, to the global
	/// CameraScroll value. Perspective cameras get only a zero scroll.
	/// </summary>
	public void SnapToTexels() {
		if (!Quantize) return;
		if (!AttachedCamera.orthographic) {
			Shader.SetGlobalVector(CameraScrollProp.ID, Vector2.zero);
			return;
		}

		// InverseTransformDirection turns the position into camera axes without moving it, and
		// TransformDirection below turns it back.
		var position    = PixCam.transform.InverseTransformDirection(PixCam.transform.position);
		var pixDimY     = PixDimensionY;
		var pixDimX     = PixDimensionX;
		var pixUnitX    = PixUnitX;
		var pixUnitY    = PixUnitY;
		var positionOld = position;
		position.x = QuantizeValue(position.x, pixUnitX);
		position.y = QuantizeValue(position.y, pixUnitY);
		position.z = QuantizeValue(position.z, Mathf.Max(pixUnitX, pixUnitY)*QuantizePixelsZ);
		scrollFrac = Smooth? (positionOld - position) : Vector3.zero;
		// Wraps the removed amount into 0 to 1 pixels: 0.03 with a unit of 0.1 gives 0.3.
		scrollFrac.x = Mathf.Repeat(scrollFrac.x / pixUnitX, 1.0f);
		scrollFrac.y = Mathf.Repeat(scrollFrac.y / pixUnitY, 1.0f);
		PixCam.transform.position = PixCam.transform.TransformDirection(position);
		var cameraPosition = PixCam.transform.InverseTransformPoint(Vector3.zero);
		var scroll = new Vector2(
			cameraPosition.x / pixDimX,
			cameraPosition.y / pixDimY
		);
		Shader.SetGlobalVector(CameraScrollProp.ID, scroll);
	}
	/// <summary>
	/// Offset in the camera plane; x and y use different rates, so they drift out of step. The
	/// shot's WobbleAmount scales it.
	/// </summary>
	void ApplyWobble(ref Vector3 position) {
		var wobbleRadius = WobbleRadius;
		if (CameraShot != null) {
			wobbleRadius *= CameraShot.WobbleAmount;
		}
		var wobbleOffset = Vector3.zero;
		wobbleOffset.x = Mathf.Sin(Time.timeSinceLevelLoad * WobbleSpeed * 1.31f) * wobbleRadius;
		wobbleOffset.y = Mathf.Cos(Time.timeSinceLevelLoad * WobbleSpeed * 0.81f) * wobbleRadius;
		position += transform.TransformVector(wobbleOffset);
	}
	void LateUpdate() {
		if (!Application.isPlaying || CameraShot == null) return;
		
		Zoom = Mathf.Clamp(Zoom, CameraShot.Zoom, 6.0f);

		// The timer runs only while the cursor is shown; hiding it resets the timer, so the cursor
		// reappears fully opaque.
		if (CameraShot.DisplayCursor) {
			if (CursorTimeout > 0.0f) {
				cursorTimer += Time.deltaTime;
			}
		} else {
			cursorTimer = 0.0f;
		}

		// Look or cursor mode eases toward the cursor plus a small sway. The rate is LookSpeed for
		// look-only and FollowSpeed otherwise; at speed 10 and 60 fps each frame covers about 17%
		// of the remaining gap.
		if (CameraShot.AllowLook || CameraShot.DisplayCursor) {
			var idealPosition = new Vector3(CursorPosition.x, CursorPosition.y, 0.0f);
			idealPosition.x += Mathf.Sin(Time.timeSinceLevelLoad * WobbleSpeed * 1.21f) * WobbleRadius * 1.5f;
			idealPosition.y += Mathf.Cos(Time.timeSinceLevelLoad * WobbleSpeed * 0.81f) * WobbleRadius * 0.5f;
			var speed = (CameraShot != null && CameraShot.AllowLook && !CameraShot.DisplayCursor)? LookSpeed : FollowSpeed;
			currentScrollPosition = Vector2.Lerp(currentScrollPosition, idealPosition, Mathf.Clamp01(Time.deltaTime * speed));
			var newPosition = CameraShot.transform.position + CameraShot.transform.TransformVector(currentScrollPosition);
			if (!CameraShot.DisplayCursor) {
				ApplyWobble(ref newPosition);
			}
			transform.position = newPosition;
		} else if (!CameraShot.HidePlayer) {
			var bounds      = CameraFocalPoint.GetLocalBounds(AttachedCamera);
			var idealPos = transform.TransformPoint(bounds.center);
			ApplyWobble(ref idealPos);
			var position = this.transform.position;
			position += (idealPos - position) * Mathf.Clamp01(Time.deltaTime * FollowSpeed);
			transform.position = position;
		} else {
			var newPosition = CameraShot.transform.position;
			ApplyWobble(ref newPosition);
			transform.position = newPosition;
		}
		// Runs after the position is settled for this frame, so the shot sees the final position.
		CameraShot.UpdateCamera(this);
		if (Cursor != null) {
			var color = CursorColor;
			color.a *= CursorOpacity;
			SpriteHelper.DrawSpritePixelPerfect(Cursor, CursorPositionWorld, PixCam.transform.rotation, PixCam, 1, color, null);
		}
	}
	/// <summary>
	/// The order matters: buffer sizes are read first, the camera is copied, PixCam is posed,
	/// shaken and then snapped, so the shaken position still lands on whole pixels. The attached
	/// camera's mask is zeroed only after PixCam has rendered.
	/// </summary>
	void OnPreCull() {
		if (!ShouldApply) return;

		var pixResolutionX = PixResolutionX;
		var pixResolutionY = PixResolutionY;

		AttachedCamera.orthographicSize  = OrthographicSize;
		AttachedCamera.fieldOfView 		 = FieldOfView;

		// Read before CopyFrom so PixCam takes the real mask; at this point OnRenderImage has
		// already restored it.
		cullingMask = AttachedCamera.cullingMask;
		PixCam.CopyFrom(AttachedCamera);

		// Widens PixCam by the ratio of buffer height to screen height so the turned square covers
		// the screen.
		if (DiagonalPixels) {
			var ratio = (float)pixResolutionY/ResolutionY;
			PixCam.orthographicSize *= ratio;
			PixCam.fieldOfView *= ratio;
		}

		var antiAliasSampleCount = 1;
		switch (AntiAliasing) {
			case (AntiAliasingMode.x2): { antiAliasSampleCount = 2; } break;
			case (AntiAliasingMode.x4): { antiAliasSampleCount = 4; } break;
			case (AntiAliasingMode.x8): { antiAliasSampleCount = 8; } break;
		}

		// Each frame the last temporary buffer is released and one of the current size is
		// requested, so resolution or aspect changes apply at once.
		if (FrameBuffer) {
			RenderTexture.ReleaseTemporary(FrameBuffer);
		}
		FrameBuffer = RenderTexture.GetTemporary(
				pixResolutionX, pixResolutionY, 16, PixCam.hdr ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default,
				RenderTextureReadWrite.Default, antiAliasSampleCount
			);
		PixCam.targetTexture = FrameBuffer;

		var cameraOldRotation = this.transform.rotation;
		// The 45-degree turn is applied to this transform so PixCam copies it, and it is undone
		// after rendering.
		if (DiagonalPixels) {
			this.transform.rotation *= Quaternion.Euler(0.0f, 0.0f, 45.0f);
		}
		PixCam.transform.position = this.transform.position;
		PixCam.transform.rotation = this.transform.rotation;

		var shakeTime = Time.timeSinceLevelLoad*ShakeSpeed;
		var shakeRotationTime = Time.timeSinceLevelLoad*ShakeRotationSpeed;
		var shakeSample = new Vector3(
			Mathf.PerlinNoise(shakeTime, 0.0f),
			Mathf.PerlinNoise(0.0f, shakeTime),
			Mathf.PerlinNoise(-shakeRotationTime, 0.0f)
		);
		// Perlin samples in 0 to 1 are mapped to −1 to 1 and scaled by ShakeRadius times Shake
		// times 2.
		if (Shake > 0.0f) {
			var shakeOffset = new Vector2(
				(shakeSample.x*2.0f - 1.0f),
				(shakeSample.y*2.0f - 1.0f)
			);
			shakeOffset *= ShakeRadius*Shake*2.0f;
			PixCam.transform.position += transform.TransformVector(new Vector3(shakeOffset.x, shakeOffset.y, 0));
		}

		SnapToTexels();

		var userRotation = (shakeSample.z*2.0f - 1.0f) * ShakeRotation * Shake + Rotation;
		// Counter-turns the diagonal 45 degrees, adds roll and shake, and for diagonal pixels
		// scales y by ResolutionY/ResolutionX.
		var rotationMatrix = Matrix4x4.TRS(
			Vector3.zero, Quaternion.Euler(0.0f, 0.0f, (DiagonalPixels ? -45.0f : 0.0f) + userRotation),
			DiagonalPixels ? new Vector3(1.0f, (float)ResolutionY/ResolutionX, 1.0f) : Vector3.one
		);
		if (BlitterMat != null) BlitterMat.SetMatrix(RotationMatrixProp.ID, rotationMatrix);

		// The rendering path is read with orthographic briefly off and then set back. When it is
		// deferred and the camera is orthographic, PixCam renders in perspective mode with the
		// orthographic matrix kept, and the matrix is reset afterwards.
		bool isOrthographic = AttachedCamera.orthographic;
		AttachedCamera.orthographic = false;
		bool isDeferred = AttachedCamera.actualRenderingPath == RenderingPath.DeferredShading;
		AttachedCamera.orthographic = isOrthographic;
		if (isDeferred && isOrthographic) {
			var previousProjectionMatrix = PixCam.projectionMatrix;

			PixCam.orthographic = false;
			PixCam.projectionMatrix = previousProjectionMatrix;

			PixCam.Render();

			PixCam.ResetProjectionMatrix();
		} else {
			PixCam.Render();
		}
		// The attached camera then renders nothing; the screen gets only the FrameBuffer blit in
		// OnRenderImage.
		AttachedCamera.cullingMask = 0;

		var cameraNewRotation = PixCam.transform.rotation;
		if (DiagonalPixels) {
			this.transform.rotation = cameraOldRotation;
		}
		PixCam.transform.rotation = cameraNewRotation;
	}
	/// <summary>
	/// The zoom is at least 1, times PixZoomRatio to cut off the padding. Without a ready buffer,
	/// the source image passes straight through.
	/// </summary>
	void OnRenderImage(RenderTexture src, RenderTexture dest) {
		if (ShouldApply && FrameBuffer && FrameBuffer.IsCreated()) {
			FrameBuffer.filterMode = filterMode;
			if (BlitterMat != null) {
				BlitterMat.SetVector(OffsetFracProp.ID, scrollFrac);
				var pixZoom = Mathf.Max(1.0f, Zoom);
				pixZoom *= PixZoomRatio;
				BlitterMat.SetFloat(ZoomProp.ID, pixZoom);
				Graphics.Blit(FrameBuffer, dest, BlitterMat);
			} else {
				Graphics.Blit(FrameBuffer, dest);
			}
		} else {
			Graphics.Blit(src, dest);
		}
		if (ShouldApply) AttachedCamera.cullingMask = cullingMask;
	}
}
}
