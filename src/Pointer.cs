/*
 * Turns mouse and touch input into pointer events once per frame for every camera that is not in
 * ignoredCameras. LateUpdate moves the previous frame's events into lastEvents and starts a fresh
 * static currentEvents list. GenerateMouseEvents and GenerateTouchEvents then cast each pointer's
 * ray into both 3D and 2D physics and pick one hit. They compare that hit with the pointer's last
 * enter or hover from the previous frame to decide on down, up, enter, exit or hover. ApplyEvent
 * sends each event to its target by SendMessage and to the matching UnityEvent, and stores most of
 * them in currentEvents, which the static GetEvents overloads filter.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;


public class Pointer : MonoBehaviour {
	/// <summary>
	/// Holds one pointer's state in one frame for one camera. Deltas are the previous position
	/// minus the current one, so a pointer that moved right by 5 pixels gets a
	/// deltaScreenPosition.x of -5.
	/// </summary>
	[System.Serializable]
	public class EventData
	{
		/// <summary>
		/// 0 for the mouse and the touch's fingerId plus 1 for touches, so finger 0 never shares an
		/// id with the mouse.
		/// </summary>
		public int id;
		
		public bool isTouch;
		public bool isMouse;
		public int currentMouseButton;
		
		public EventType eventType;
		
		public Vector3 screenPosition;
		public Vector3 deltaScreenPosition;
		public Vector3 deltaWorldPosition;
		public Vector3 worldPosition;
		/// <summary>
		/// Point where the chosen 2D or 3D hit landed; zero when nothing was hit.
		/// </summary>
		public Vector3 hitPosition;
		
		public GameObject target;
		/// <summary>
		/// Gets the world position. (Distance: Distance from camera)
		/// </summary>
		public Vector3 GetWorldPosition (float _distance)
		{
			// ScreenToWorldPoint reads screen z as distance from the camera, so overwriting it
			// moves the result along the pointer's ray. On a perspective camera, 10 gives a point
			// 10 units in front of the camera plane.
			Vector3 screenPos = screenPosition;
			screenPos.z = _distance;
			return eventCamera.ScreenToWorldPoint(screenPos);
		}
		
		/// <summary>
		/// Gets the position on plane.
		/// </summary>
		/// <returns>The position on plane.</returns>
		/// <param name="_planePosition">Plane position.</param>
		/// <param name="_planeNormal">Plane normal.</param>
		public Vector3 GetPositionOnPlane (Vector3 _planePosition, Vector3 _planeNormal)
		{
			Plane localPlane = new Plane();
			localPlane.SetNormalAndPosition(_planeNormal, _planePosition);
			Ray eventRay = eventCamera.ScreenPointToRay(screenPosition);
			
			float dist = 0.0f;
			// The point is built from the distance Raycast writes, whether or not it reports a
			// hit. For a ray parallel to the plane that distance is 0, so the ray origin is
			// returned.
			localPlane.Raycast(eventRay, out dist);
			
			return eventRay.direction*dist+eventRay.origin;
		}
		
		public bool IsMove
		{
			// True when the screen position differs from this pointer's previous enter or hover on
			// the same camera. It is false on a pointer's first event, whose delta is zero.
			get{return deltaScreenPosition.magnitude > 0;}
		}
		
		public Camera eventCamera;
		
		public bool isMouseLeftButton;
		public bool isMouseRightButton;
		public bool isMouseMiddleButton;
		
		public Touch touchData;
		
		public EventData(int _id, EventType _type, Vector3 _sp, Vector3 _wp, GameObject _target, Camera _camera, Vector3 _hitPosition, Vector3 _deltaScreenPos, Vector3 _deltaWorldPos, bool _mbl = false, bool _mbr = false, bool _mbm = false, Touch? _touchData = null)
		{
			id = _id;
			eventType = _type;
			screenPosition = _sp;
			worldPosition = _wp;
			
			deltaScreenPosition = _deltaScreenPos;
			deltaWorldPosition = _deltaWorldPos;
			
			target = _target;
			eventCamera = _camera;
			
			isMouseLeftButton = _mbl;
			isMouseRightButton = _mbr;
			isMouseMiddleButton = _mbm;
			
			// With no touch the event counts as a mouse event, and touchData holds only default
			// values.
			if(_touchData == null)
			{
					isTouch = false;
					isMouse = true;
					touchData = new Touch();
			}
			else
			{
					isTouch = true;
					isMouse = false;
					touchData = _touchData.Value;
			}
			
			hitPosition = _hitPosition;
		}
	}

	[System.Serializable]
	public class PointerEvent : UnityEngine.Events.UnityEvent <EventData>{}
	
	/// <summary>
	/// Each UnityEvent fires only for its matching EventType, after the target's SendMessage.
	/// Listeners therefore receive the same EventData instance that the target got.
	/// </summary>
	public PointerEvent onDownEvents = new PointerEvent();
	public PointerEvent onUpEvents = new PointerEvent();
	public PointerEvent onEnterEvents = new PointerEvent();
	public PointerEvent onExitEvents = new PointerEvent();
	public PointerEvent onHoverEvents = new PointerEvent();

	/// <summary>
	/// ApplyEvent uses these member names as SendMessage method names, so renaming a member changes
	/// which method a target must define.
	/// </summary>
	public enum EventType
	{
		OnPointerEnter,
		OnPointerExit,
		OnPointerDown,
		OnPointerUp,
		OnPointerHover
	};
	
	/// <summary>
	/// Gets the events by id and type.
	/// </summary>
	/// <returns>The events.</returns>
	/// <param name="_id">Pointer ID (0 = Mouse, touches = finger ID + 1) </param>
	/// <param name="_type">Event type (OnPointerEnter = 0, OnPointerExit = 1, OnPointerDown = 2, OnPointerUp = 3, OnPointerHover = 4 )</param>
	public static List<EventData> GetEvents (int _id, EventType _type)
	{
		// Reads the static list built by the most recent LateUpdate, so results cover one frame
		// only. Exit events are not stored there and so never appear.
		List<EventData> result = new List<EventData>();
		for (int i = 0; i < currentEvents.Count; i++) {
			if(currentEvents[i].id == _id && currentEvents[i].eventType == _type)
			{
				result.Add(currentEvents[i]);
			}
		}
		return result;
	}
	
	
	/// <summary>
	/// Gets the events by type.
	/// </summary>
	/// <returns>The events.</returns>
	/// <param name="_type">Event type (OnPointerEnter = 0, OnPointerExit = 1, OnPointerDown = 2, OnPointerUp = 3, OnPointerHover = 4 )</param>
	public static List<EventData> GetEvents (EventType _type)
	{
		List<EventData> result = new List<EventData>();
		for (int i = 0; i < currentEvents.Count; i++) {
			if( currentEvents[i].eventType == _type)
			{
				result.Add(currentEvents[i]);
			}
		}
		return result;
	}
	
	/// <summary>
	/// Gets the events by id.
	/// </summary>
	/// <returns>The events.</returns>
	/// <param name="_id">Pointer ID (0 = Mouse, touches = finger ID + 1) </param>
	public static List<EventData> GetEvents (int _id)
	{
		List<EventData> result = new List<EventData>();
		for (int i = 0; i < currentEvents.Count; i++) {
			if(currentEvents[i].id == _id)
			{
				result.Add(currentEvents[i]);
			}
		}
		return result;
	}

	/// <summary>
	/// Shared by all Pointer instances and replaced, not cleared, in each LateUpdate, so a
	/// reference taken earlier keeps the old frame's events.
	/// </summary>
	public static List<EventData> currentEvents = new List<EventData>();
	/// <summary>
	/// Previous frame's currentEvents. Only its enter and hover entries are consulted, to find each
	/// pointer's previous target and position.
	/// </summary>
	List<EventData> lastEvents = new List<EventData>();

	public List<Camera> ignoredCameras;
	public bool simulateMouseWithTouches;
	
	void OnEnable ()
	{
		// Applied only on enable, so changing the field later has no effect until the component is
		// enabled again.
		Input.simulateMouseWithTouches = simulateMouseWithTouches;
	}
	
	void LateUpdate () {
		// The swap must come first, because both generators search lastEvents for the previous
		// frame while adding to the new list.
		lastEvents = currentEvents;
		currentEvents = new List<EventData>();

		Camera[] cameras = Camera.allCameras;
		for(int i = 0; i < cameras.Length; i++)
		{
			if(!ignoredCameras.Contains(cameras[i]))
			{
				GenerateMouseEvents(cameras[i]);
				GenerateTouchEvents(cameras[i]);
			}
		}
	}
	
	/// <summary>
	/// Scratch fields, overwritten for every camera and every touch.
	/// </summary>
	Ray mouseRay;

	RaycastHit hit;

	void GenerateMouseEvents(Camera evtCamera)
	{
		mouseRay = evtCamera.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));

		// Both physics worlds are tested. A hit counts only if the camera's ContainsLayer check
		// accepts its object.
		Physics.Raycast(mouseRay, out hit);

		Vector3 mpos = Input.mousePosition;

		var h2= Raycast2D(mouseRay);

		Vector3 hitPoint = new Vector3(0,0,0);

		GameObject go = null;
		GameObject h2go = null;
		GameObject hitgo = null;

		if(h2.collider && evtCamera.ContainsLayer(h2.collider.gameObject))
		{
			h2go = h2.collider.gameObject;
		}
		if(hit.collider && evtCamera.ContainsLayer(hit.collider.gameObject))
		{
			hitgo = hit.collider.gameObject;
		}

		// Uses whichever hit exists, or the one with the smaller distance when both do; equal
		// distances go to the 3D hit. With no hit, go stays null and hitPoint stays zero.
		if(h2go && !hitgo)
		{
			go = h2go;
			hitPoint = h2.point;
		}
		else if(hitgo && !h2go)
		{
			go = hitgo;
			hitPoint = hit.point;
		}
		else if (h2go && hitgo) 
		{
			if(h2.distance < hit.distance)
			{
				go = h2go;
				hitPoint = h2.point;
			}
			else
			{
				go = hitgo;
				hitPoint = hit.point;
			}
		}

		if(go)
		{
			Vector3 dir = hitPoint - evtCamera.transform.position;
			float angle = Vector3.Angle(evtCamera.transform.forward, dir);

			// Projects the hit onto the camera's forward axis to get view depth. For example, a
			// hit 10 units away and 60 degrees off forward gives z = cos 60° × 10 = 5, so
			// ScreenToWorldPoint lands at the hit's depth. Without a hit, z keeps the value read
			// from Input.mousePosition.
			mpos.z = Mathf.Abs( Mathf.Cos( angle * Mathf.Deg2Rad) * dir.magnitude );
		}

		Vector3 worldMousePosition = evtCamera.ScreenToWorldPoint (mpos);

		int id = 0;

		EventData lastData = null;

		bool lb = Input.GetMouseButton (0);
		bool rb = Input.GetMouseButton (1);
		bool mb = Input.GetMouseButton (2);

		// Takes the last enter or hover this pointer produced on this same camera in the previous
		// frame. Down and up entries are skipped, so they never serve as the previous position.
		for (int i = 0; i < lastEvents.Count; i++) {
			if(lastEvents[i].id == id && lastEvents[i].eventCamera == evtCamera)
			{
				if(lastEvents[i].eventType == EventType.OnPointerEnter || lastEvents[i].eventType == EventType.OnPointerHover)
				{
					lastData = lastEvents[i];
				}
			}
		}

		Vector3 delta = new Vector3 (0, 0, 0);
		Vector3 deltaw = new Vector3 (0, 0, 0);

		if (lastData != null) {
			delta = lastData.screenPosition - mpos;
			deltaw = lastData.worldPosition - worldMousePosition;
		}

		// This one instance is reused below and retyped as exit, enter or hover.
		EventData evtData = new EventData (id, EventType.OnPointerHover, mpos, worldMousePosition, go, evtCamera, hitPoint, delta, deltaw, lb, rb, mb);

		// Each pressed or released button sends its own event with data of its own, so the stored
		// down and up events keep their type.
		if (Input.GetMouseButtonDown (0))
		{
			ApplyEvent (new EventData (id, EventType.OnPointerDown, mpos, worldMousePosition, go, evtCamera, hitPoint, delta, deltaw, lb, rb, mb), true);
		}

		if (Input.GetMouseButtonDown (1))
		{
			ApplyEvent (new EventData (id, EventType.OnPointerDown, mpos, worldMousePosition, go, evtCamera, hitPoint, delta, deltaw, lb, rb, mb), true);
		}

		if (Input.GetMouseButtonDown (2))
		{
			ApplyEvent (new EventData (id, EventType.OnPointerDown, mpos, worldMousePosition, go, evtCamera, hitPoint, delta, deltaw, lb, rb, mb), true);
		}

		if (Input.GetMouseButtonUp (0))
		{
			ApplyEvent (new EventData (id, EventType.OnPointerUp, mpos, worldMousePosition, go, evtCamera, hitPoint, delta, deltaw, lb, rb, mb), true);
		}

		if (Input.GetMouseButtonUp (1))
		{
			ApplyEvent (new EventData (id, EventType.OnPointerUp, mpos, worldMousePosition, go, evtCamera, hitPoint, delta, deltaw, lb, rb, mb), true);
		}

		if (Input.GetMouseButtonUp (2))
		{
			ApplyEvent (new EventData (id, EventType.OnPointerUp, mpos, worldMousePosition, go, evtCamera, hitPoint, delta, deltaw, lb, rb, mb), true);
		}



		// Decides enter, exit and hover from the previous target. Hovering A last frame and B now
		// sends exit to A, then enter to B; hovering A again sends only hover.
		if (go == null) {
				if (lastData != null) {
						if (lastData.target != null) {
								// With no hit now but a target before, exit goes to the old
								// target, and then an enter with a null target is stored. The next
								// frame then finds a null previous target and sends hover.
								evtData.eventType = EventType.OnPointerExit;
								evtData.target = lastData.target;
								// Exit is applied without storing because evtData becomes the
								// enter event right after, and storing it would put the same
								// instance into currentEvents twice.
								ApplyEvent (evtData, false);
								evtData.target = go;

								evtData.eventType = EventType.OnPointerEnter;
								ApplyEvent (evtData);
						} else {
								evtData.eventType = EventType.OnPointerHover;
								ApplyEvent (evtData);
						}
				} else {
						// The mouse is always reported, so with no hit and no history it still
						// sends a hover with a null target.
						evtData.eventType = EventType.OnPointerHover;
						ApplyEvent (evtData);
				}
		} else {
				if (lastData != null) {
						if (!System.Object.ReferenceEquals (lastData.target, go)) {
							evtData.eventType = EventType.OnPointerExit;
							evtData.target = lastData.target;
							ApplyEvent (evtData, false);
							evtData.target = go;
							evtData.eventType = EventType.OnPointerEnter;
							ApplyEvent (evtData);
						} else {
							evtData.eventType = EventType.OnPointerHover;
							ApplyEvent (evtData);
						}
				} else {
					evtData.eventType = EventType.OnPointerEnter;
					ApplyEvent (evtData);
				}
		}




	}
	
	void GenerateTouchEvents(Camera evtCamera)
	{
		// Uses the same hit choice and depth rule as the mouse, run once for each active touch on
		// this camera.
		foreach (Touch touch in Input.touches) {
			Vector3 tpos = touch.position;
			mouseRay = evtCamera.ScreenPointToRay(new Vector3(tpos.x, tpos.y, 0));
			
			Physics.Raycast(mouseRay, out hit);


			var h2= Raycast2D(mouseRay);
			
			Vector3 hitPoint = new Vector3(0,0,0);
			
			GameObject go = null;
			
			GameObject h2go = null;
			GameObject hitgo = null;
			
			if(h2.collider && evtCamera.ContainsLayer(h2.collider.gameObject))
			{
				h2go = h2.collider.gameObject;
			}
			if(hit.collider && evtCamera.ContainsLayer(hit.collider.gameObject))
			{
				hitgo = hit.collider.gameObject;
			}
			
			if(h2go && !hitgo)
			{
				go = h2go;
				hitPoint = h2.point;
			}
			else if(hitgo && !h2go)
			{
				go = hitgo;
				hitPoint = hit.point;
			}
			else if (h2go && hitgo) 
			{
				if(h2.distance < hit.distance)
				{
					go = h2go;
					hitPoint = h2.point;
				}
				else
				{
					go = hitgo;
					hitPoint = hit.point;
				}
			}
			
			if(go)
			{
				// As on the mouse path, depth is taken from the hit point.
				Vector3 dir = hitPoint - evtCamera.transform.position;
				float angle = Vector3.Angle(evtCamera.transform.forward, dir);
				
				tpos.z = Mathf.Abs( Mathf.Cos( angle * Mathf.Deg2Rad) * dir.magnitude );
			}
			
			Vector3 worldTouchPosition = evtCamera.ScreenToWorldPoint (tpos);
			
			int id = (touch.fingerId+1);
			
			EventData lastData = null;
			
			for (int i = 0; i < lastEvents.Count; i++) {
				if(lastEvents[i].id == id && lastEvents[i].eventCamera == evtCamera)
				{
					if(lastEvents[i].eventType == EventType.OnPointerEnter || lastEvents[i].eventType == EventType.OnPointerHover)
					{
						lastData = lastEvents[i];
					}
				}
			}
			
			
			Vector3 delta = new Vector3 (0, 0, 0);
			Vector3 deltaw = new Vector3 (0, 0, 0);
			
			if (lastData != null) {
				delta = lastData.screenPosition - tpos;
				deltaw = lastData.worldPosition - worldTouchPosition;
			}

			EventData evtData = new EventData (id, EventType.OnPointerHover, tpos, worldTouchPosition, go, evtCamera, hitPoint, delta, deltaw, _touchData: touch);
			// Began and Ended add down and up events as fresh instances, separate from evtData.
			if (touch.phase == TouchPhase.Began)
			{
				ApplyEvent (new EventData (id, EventType.OnPointerDown, tpos, worldTouchPosition, go, evtCamera, hitPoint, delta, deltaw, _touchData: touch), true);
			}
			if (touch.phase == TouchPhase.Ended)
			{
				ApplyEvent (new EventData (id, EventType.OnPointerUp, tpos, worldTouchPosition, go, evtCamera, hitPoint, delta, deltaw, _touchData: touch), true);
			}


			
			// Unlike the mouse, a touch that hits nothing and has no previous enter or hover sends
			// nothing.
			if (go == null) {
				if (lastData != null) {
					if (lastData.target != null) {
						evtData.eventType = EventType.OnPointerExit;
						evtData.target = lastData.target;
						ApplyEvent (evtData, false);
						evtData.target = go;
						
						evtData.eventType = EventType.OnPointerEnter;
						ApplyEvent (evtData);
					} else {
						evtData.eventType = EventType.OnPointerHover;
						ApplyEvent (evtData);
					}
				} 
			} else {
				// Enter and hover for a touch happen only while it stays or moves, not in the
				// frame it begins or ends; the frame it ends sends the exit.
				if (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved) {

					if (lastData != null) {
						if (!System.Object.ReferenceEquals (lastData.target, go)) {
							evtData.eventType = EventType.OnPointerExit;
							evtData.target = lastData.target;
							ApplyEvent (evtData, false);
							evtData.target = go;

							evtData.eventType = EventType.OnPointerEnter;
							ApplyEvent (evtData);
						} else {
							evtData.eventType = EventType.OnPointerHover;
							ApplyEvent (evtData);
						}
					} else {
						evtData.eventType = EventType.OnPointerEnter;
						ApplyEvent (evtData);
					}
				} else if (touch.phase == TouchPhase.Ended && lastData != null && lastData.target != null) {
					evtData.eventType = EventType.OnPointerExit;
					evtData.target = lastData.target;
					ApplyEvent (evtData, false);
				}
			}

		}
		
	}
	
	void ApplyEvent (EventData e, bool addToEvents = true)
	{
		// SendMessage calls a method named after eventType, such as OnPointerDown(EventData), on
		// each MonoBehaviour of the target object; a missing method is not an error.
		if(e.target)
		e.target.SendMessage (e.eventType.ToString (), e, SendMessageOptions.DontRequireReceiver);
		
		if(addToEvents)
		currentEvents.Add (e);
		
		if(e.eventType == EventType.OnPointerDown)
		onDownEvents.Invoke(e);
		
		if(e.eventType == EventType.OnPointerUp)
		onUpEvents.Invoke(e);
		
		if(e.eventType == EventType.OnPointerEnter)
		onEnterEvents.Invoke(e);
		
		if(e.eventType == EventType.OnPointerExit)
		onExitEvents.Invoke(e);
		
		if(e.eventType == EventType.OnPointerHover)
		onHoverEvents.Invoke(e);
	}

	/// <summary>
	/// The one-slot buffer means only the first intersection Physics2D reports is returned. With
	/// none, the result is a default hit whose collider is null, which callers treat as no 2D hit.
	/// </summary>
	public RaycastHit2D Raycast2D (Ray _ray)
	{
		RaycastHit2D[] h2d = new RaycastHit2D[1];
		
		int c = Physics2D.GetRayIntersectionNonAlloc(_ray, h2d);

		if (c > 0) {
			return h2d[0];
		}

		return new RaycastHit2D();
	}
}
