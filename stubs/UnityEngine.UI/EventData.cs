// Stand-in for UnityEngine.EventSystems' event data and handler interfaces (BaseEventData, IEventSystemHandler,
// ICancelHandler, ISelectHandler, IDeselectHandler): the types an input module or event system passes to the
// selected object's handlers.
namespace UnityEngine.EventSystems {
    public class BaseEventData {
        public BaseEventData(EventSystem eventSystem) {
        }
    }

    public interface IEventSystemHandler {
    }

    public interface ICancelHandler : IEventSystemHandler {
        void OnCancel(BaseEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler {
        void OnDeselect(BaseEventData eventData);
    }
}
