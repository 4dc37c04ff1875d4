public delegate void EventHandler();
