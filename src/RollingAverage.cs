/*
 * Average of the last N values, kept in a ring buffer. The running sum is updated with each new
 * value and recomputed from the buffer on every wrap, so rounding from repeated adding and
 * subtracting doesn't build up.
 */
namespace Creed_Arena {
    class RollingAverage {
        private float[] sampleValues;
        private int sampleCount;
        private float valueSum;
        private int currentPosition;

        public RollingAverage(int sampleCount) {
            sampleValues = new float[sampleCount];
        }

        public void AddValue(float newValue) {
            valueSum -= sampleValues[currentPosition];
            valueSum += newValue;
            sampleValues[currentPosition] = newValue;
            currentPosition++;

            // Counts filled slots until the buffer is full, so values 2 and 4 in a buffer of 4
            // average 3.
            if (currentPosition > sampleCount) sampleCount = currentPosition;

            if (currentPosition >= sampleValues.Length) {
                currentPosition = 0;

                valueSum = 0;
                foreach (float f in sampleValues) {
                    valueSum += f;
                }
            }
        }

        public float AverageValue {
            get {
                if (sampleCount == 0) return 0;
                return valueSum / sampleCount;
            }
        }
    }
}
