// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): canvases,
// texts, images and buttons keep their state; the program hosting the game reads the texts to show them.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Canvas : Behaviour { }
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		/// <summary>
		/// Only listeners added through AddListener are kept and invoked. Unlike Unity, there are
		/// no persistent listeners set up in a scene.
		/// </summary>
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => listeners.Add(call);
		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
				call();
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : EventSystems.UIBehaviour
	{
		Material graphicMaterial;

		public Color color = Color.white;
		public Material material { get => graphicMaterial ??= new Material(); set => graphicMaterial = value; }
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public struct Navigation
	{
		public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
	}

	public class Selectable : EventSystems.UIBehaviour
	{
		protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

		public Navigation navigation;

		/// <summary>The state the selectable shows.</summary>
		protected SelectionState currentSelectionState { get; private set; }

		protected virtual void DoStateTransition(SelectionState state, bool instant) { currentSelectionState = state; }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : Events.UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
}
