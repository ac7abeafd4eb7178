/*
 * Indexes the bones of a character skeleton, numbered 0 to 57: the Skeleton root, then the pelvis
 * and spine, the left arm and hand, the neck and head, the right arm and hand, and then the legs.
 */
namespace ZombieApocalypse
{
    public enum Bone
    {
        Skeleton = 0,
        pelvis = 1,
        spine3 = 2,
        spine2 = 3,
        spine1 = 4,
        clavicle_L = 5,
        shoulder_L = 6,
        elbow_L = 7,
        hand_L = 8,
        finger_2_1_L = 9,
        finger_2_2_L = 10,
        finger_2_3_L = 11,
        finger_1_1_L = 12,
        finger_1_2_L = 13,
        finger_1_3_L = 14,
        finger_3_1_L = 15,
        finger_3_2_L = 16,
        finger_3_3_L = 17,
        finger_4_1_L = 18,
        finger_4_2_L = 19,
        finger_4_3_L = 20,
        finger_5_1_L = 21,
        finger_5_2_L = 22,
        finger_5_3_L = 23,
        equip_L = 24,
        neck = 25,
        head = 26,
        eye_L = 27,
        eye_R = 28,
        mouth = 29,
        clavicle_R = 30,
        shoulder_R = 31,
        elbow_R = 32,
        hand_R = 33,
        finger_2_1_R = 34,
        finger_2_2_R = 35,
        finger_2_3_R = 36,
        /// <summary>
        /// Right-hand finger groups run 2, 3, 4, 1, 5, unlike the left hand's 2, 1, 3, 4, 5, so the
        /// same finger sits at different offsets from each hand bone.
        /// </summary>
        finger_3_1_R = 37,
        finger_3_2_R = 38,
        finger_3_3_R = 39,
        finger_4_1_R = 40,
        finger_4_2_R = 41,
        finger_4_3_R = 42,
        finger_1_1_R = 43,
        finger_1_2_R = 44,
        finger_1_3_R = 45,
        finger_5_1_R = 46,
        finger_5_2_R = 47,
        finger_5_3_R = 48,
        equip_R = 49,
        upperleg_R = 50,
        knee_R = 51,
        ankle_R = 52,
        foot_R = 53,
        upperleg_L = 54,
        knee_L = 55,
        ankle_L = 56,
        foot_L = 57,
        /// <summary>
        /// Count is 58, one past foot_L.
        /// </summary>
        Count
    }
}
