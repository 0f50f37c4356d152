/*
 * Stand-in for the Windows CE coredll.dll: only SendMessage and PostMessage, with the
 * signatures UISafeInvoker imports. Both hand the message to the MessageWindow stand-in
 * (MessageWindow.cs), which registers its handler here; the handler runs WndProc on the
 * thread that created the window, waiting for it (send) or not (post).
 */

typedef int (*message_handler)(void *hWnd, int msg, short wParam, void *lParam, int post);

static message_handler handler;

void SetMessageHandler(message_handler messageHandler)
{
	handler = messageHandler;
}

int SendMessage(void *hWnd, int msg, short wParam, void *lParam)
{
	return handler(hWnd, msg, wParam, lParam, 0);
}

int PostMessage(void *hWnd, int msg, short wParam, void *lParam)
{
	return handler(hWnd, msg, wParam, lParam, 1);
}
