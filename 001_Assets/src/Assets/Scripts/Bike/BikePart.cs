/// @brief	The parts a bike skin is made of: the bike's and the rider's.
public enum BikePart {
	Bike,
	RearSuspension,
	FrontSuspension,
	FrontSuspensionCover,
	RearWheel,
	FrontWheel,
	Head,
	Body,
	LeftHand,
	RightHand,
	LeftShoulder,
	RightShoulder,
	LeftLeg,
	RightLeg,
	LeftFoot,
	RightFoot,
}
