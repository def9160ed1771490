/*
 * Times frames while a benchmark runs and turns the time of a fixed math loop into an avatar-count
 * limit. Each Update closes the previous frame's sample into a circular buffer and averages the
 * buffer. It then scales the device profile's avatar count by the profile's reference loop time
 * over the measured average, and publishes that limit with the average FPS on
 * BenchmarkAvatarLimit. Next it starts the stopwatch and times the loop. LateUpdate and the camera
 * callbacks read the same stopwatch, so every sample time is milliseconds since that point.
 * StartBenchmark must be called first, and after StopBenchmark Update does nothing.
 */
using Delta.Core.Utility;
using Delta.Device;
using SRDebugger;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Delta.Avatar.Benchmark
{
	[RequireComponent(typeof(BenchmarkLateUpdateListener))]
	public class BenchmarkAvatar : Core.Utility.SingletonMonoBehaviour<BenchmarkAvatar>
	{
		/// <summary>
		/// A reference profile: at an average loop time of benchmarkTime ms, validAvatarNum avatars
		/// are allowed.
		/// </summary>
		private struct AvatarLimitData
		{
			public double renderTime;
			public double benchmarkTime;
			public int validAvatarNum;
		}

		AvatarLimitData pc_fps60 = new AvatarLimitData
		{
			renderTime = 0.1,
			benchmarkTime = 0.675,
			validAvatarNum = 100
		};

		AvatarLimitData smartPhone_fps30 = new AvatarLimitData
		{
			renderTime = 0.1,
			benchmarkTime = 0.115,
			validAvatarNum = 80
		};


		/// <summary>
		/// One frame's sample, all in milliseconds.
		/// </summary>
		private struct BenchmarkData
		{
			public double frameTime;
			public double updateTime;
			public double renderTime;
			public double otherTime;
			public double benchmarkTime;
		}

		float fps_;
		float averageFPS_;
		int fpsCounter_;

		const int bufferSize = 300;
		private CircularBuffer<BenchmarkData> benchmarkDataBuffer = new CircularBuffer<BenchmarkData>(bufferSize);

		private BenchmarkData lastBenchmarkData;
		private StringBuilder strBenchmark = new StringBuilder();
		private readonly Stopwatch benchmarkStopwatch = new Stopwatch();
		double renderStartTime;

		bool isStart;
		bool isEnd;

		public double averageFrameTime { get; private set; }
		public double averageUpdateTime { get; private set; }
		public double averageRenderTime { get; private set; }
		public double averageOtherTime { get; private set; }
		public double averageBenchmarkTime { get; private set; }

		public void StartBenchmark()
		{
			isStart = true;
			fps_ = 0;
			averageFPS_ = 0;
			fpsCounter_ = 0;
			Debug.Log("Start Benchmark!");
		}

		public void StopBenchmark()
		{
			isEnd = true;
			Debug.Log("Stop Benchmark!");
		}

		protected override void Awake()
		{
			base.Awake();
			// The required listener component supplies LateUpdate timing without this class
			// defining LateUpdate.
			GetComponent<BenchmarkLateUpdateListener>().OnLateUpdate = OnLateUpdate;
			Camera.onPreRender += OnCameraPreRender;
			Camera.onPostRender += OnCameraPostRender;
		}

		public void Update()
		{
			if (!isStart || isEnd)
				return;

			// fps_ is a running sum of per-frame FPS. Once the counter reaches 10000, averageFPS_
			// stops changing.
			fps_ += 1.0f / Time.deltaTime;
			if (fpsCounter_ < 10000)
			{
				fpsCounter_ += 1;
				averageFPS_ = fps_ / fpsCounter_;
			}

			// Pushes the previous frame's sample. On the first frame after starting, the stopwatch
			// is not running, so nothing is pushed.
			EndFrame();

			if (benchmarkDataBuffer.Count > 0)
			{
				double frameVal = 0, updateVal = 0, renderVal = 0, otherVal = 0, benchmarkVal = 0;

				int length = benchmarkDataBuffer.Count;
				for (int i = 0; i < length; i++)
				{
					frameVal += benchmarkDataBuffer[i].frameTime;
					updateVal += benchmarkDataBuffer[i].updateTime;
					renderVal += benchmarkDataBuffer[i].renderTime;
					otherVal += benchmarkDataBuffer[i].otherTime;
					benchmarkVal += benchmarkDataBuffer[i].benchmarkTime;
				}

				averageFrameTime = frameVal / length;
				averageUpdateTime = updateVal / length;
				averageRenderTime = renderVal / length;
				averageOtherTime = otherVal / length;
				averageBenchmarkTime = benchmarkVal / length;

				int avatarLimit = -1;

				if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
				{
					// For example, a reference of 0.115 ms over a measured 0.23 ms gives 0.5 × 80
					// = 40. A measured 0.05 ms gives 184, which is clamped to 80.
					avatarLimit = (int)((smartPhone_fps30.benchmarkTime / averageBenchmarkTime) * smartPhone_fps30.validAvatarNum);
					avatarLimit = Mathf.Clamp(avatarLimit, 1, smartPhone_fps30.validAvatarNum);
				}
				else
				{
					avatarLimit = (int)((pc_fps60.benchmarkTime / averageBenchmarkTime) * pc_fps60.validAvatarNum);
					avatarLimit = Mathf.Clamp(avatarLimit, 1, pc_fps60.validAvatarNum);
				}

				SingletonMonoBehaviour<BenchmarkAvatarLimit>.Instance.avatarLimit = avatarLimit;

			}

			SingletonMonoBehaviour<BenchmarkAvatarLimit>.Instance.averageFPS = averageFPS_;

			// The stopwatch was reset in EndFrame, so it counts from zero at this point.
			benchmarkStopwatch.Start();
			double beforeTime = benchmarkStopwatch.Elapsed.TotalMilliseconds;
			float total = 0;
			// A fixed 5000-iteration floating-point loop serves only as work of constant size to
			// time.
			for (int n = 0; n < 5000; ++n)
			{
				total += (1f / Mathf.Pow(16, n)) * (4f / (8 * n + 1) - 2f / (8 * n + 4) - 1f / (8 * n + 5) - 1f / (8 * n + 6));
			}
			// The loop time is pushed with this frame's sample at the next EndFrame.
			lastBenchmarkData.benchmarkTime = benchmarkStopwatch.Elapsed.TotalMilliseconds - beforeTime;
		}

		private void EndFrame()
		{
			if (benchmarkStopwatch.IsRunning)
			{
				lastBenchmarkData.frameTime = Time.unscaledDeltaTime * 1000;
				// The time left after the update and render parts. updateTime is measured from the
				// stopwatch start, so it already includes the loop time.
				lastBenchmarkData.otherTime = benchmarkStopwatch.Elapsed.TotalMilliseconds - lastBenchmarkData.updateTime - lastBenchmarkData.renderTime;

				benchmarkDataBuffer.PushBack(lastBenchmarkData);
				benchmarkStopwatch.Reset();
				// -1 lets the first camera of the next frame mark the start of rendering.
				renderStartTime = -1;
			}
		}

		void OnLateUpdate()
		{
			lastBenchmarkData.updateTime = benchmarkStopwatch.Elapsed.TotalMilliseconds;
		}

		void OnCameraPreRender(Camera cam)
		{
			// Only the first camera in a frame sets the start. Each post-render overwrites the
			// end, so render time runs from the first camera's pre-render to the last camera's
			// post-render.
			if (renderStartTime == -1)
				renderStartTime = benchmarkStopwatch.Elapsed.TotalMilliseconds;
		}

		void OnCameraPostRender(Camera cam)
		{
			lastBenchmarkData.renderTime = benchmarkStopwatch.Elapsed.TotalMilliseconds - renderStartTime;
		}
	}

	/// <summary>
	/// Holds the benchmark results for other code. avatarLimit is -1 until the first limit is
	/// computed.
	/// </summary>
	public class BenchmarkAvatarLimit : Core.Utility.SingletonMonoBehaviour<BenchmarkAvatarLimit>
	{
		public float averageFPS;

		[SerializeField]
		public int avatarLimit=-1;

		// Start is called before the first frame update
		public void Start()
		{
			// Keeps the results across scene loads.
			DontDestroyOnLoad(this);
		}

		public void Destroy()
		{
			Destroy(gameObject);
		}

	}

}
