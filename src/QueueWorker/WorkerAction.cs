/*
 * Queue worker callback taking an item and its handle and returning a bool.
 */
namespace Evnonex.QueueWorker {

public delegate bool WorkerAction<T>(T item, QueueWorkerHandle handle);

} // namespace Evnonex.QueueWorker
