/*
 * Converts input into movement for one character. The selected character reads keyboard axes or a
 * touch joystick into moveX and moveY. FixedUpdate applies those values to the character
 * controller, or pans the map preview object within the map bounds while that object exists. After
 * moving, the selected character reports its input to the server only within half a second of a
 * PlayerMoveSynchronization call.
 */
using PeltaRen;
using TouchControlsKit;
using UnityEngine;

namespace HotFix_Project {
	public class PlayerMove {
		private PeltaRen.PlayerMove gyPlayerMove;
		private readonly string uid;
		private CameraMove cameraMove;

	    public PlayerMove(PeltaRen.PlayerMove gyPlayerMove) {
			this.gyPlayerMove = gyPlayerMove;
			// The GameObject name serves as the uid and is compared with
			// GlobalCache.SelectedCharacterUid to find the player-controlled character.
			this.uid = gyPlayerMove.name;
	    }

		public void Start() {
			gyPlayerMove.characterController2D = gyPlayerMove.GetComponent<PeltaRen.CharacterController2D>();
			// Only the selected character gets a camera reference. When it is null, FixedUpdate
			// just moves the character and skips the preview and network steps.
			if (uid == GlobalCache.SelectedCharacterUid)
				cameraMove = GameObject.Find("GameCamera").GetComponent<CameraMove>();
		}

		public void UpdateForWindows() {
			if (uid != GlobalCache.SelectedCharacterUid)
				return ;

	        gyPlayerMove.moveX = Input.GetAxisRaw("Horizontal");
	        gyPlayerMove.moveY = Input.GetAxisRaw("Vertical");
	    }

		public void UpdateForMobile() {
			if (uid != GlobalCache.SelectedCharacterUid)
				return ;

			Vector2 axis = TCKInput.GetAxis("Joystick");

			// Casting truncates toward zero, so any value between -1 and 1 first becomes 0. The
			// checks below make horizontal movement react from ±0.5, while vertical movement needs
			// full deflection. Example: axis (0.6, 0.9) gives moveX 1 and moveY 0.
			gyPlayerMove.moveX = (int) axis.x;
			gyPlayerMove.moveY = (int) axis.y;

			if (axis.x <= -0.5)
				gyPlayerMove.moveX = -1;
			if (axis.x >=  0.5)
				gyPlayerMove.moveX =  1;
			if (axis.y <= -1)
				gyPlayerMove.moveY = -1;
			if (axis.y >=  1)
				gyPlayerMove.moveY =  1;
	    }

		public void FixedUpdate() {
			if (null == cameraMove) {
				gyPlayerMove.characterController2D.Move(gyPlayerMove.moveX * gyPlayerMove.speedX, gyPlayerMove.moveY * gyPlayerMove.speedY, gyPlayerMove.jump, true, true);
				return ;
			}
			// While a preview object exists, input pans that object instead of the character.
			// Movement is zeroed only in a direction that would go further past a map bound.
			if (null != cameraMove.mapPreviewObj) {
				Transform shadowTransform = cameraMove.mapPreviewObj.transform;
				if (gyPlayerMove.moveX < 0 && shadowTransform.position.x < MapLoader.leftMost)
					gyPlayerMove.moveX = 0;
				if (gyPlayerMove.moveX > 0 && shadowTransform.position.x > MapLoader.rightMost)
					gyPlayerMove.moveX = 0;
				if (gyPlayerMove.moveY > 0 && shadowTransform.position.y > MapLoader.topMost)
					gyPlayerMove.moveY = 0;
				if( gyPlayerMove.moveY < 0 && shadowTransform.position.y < MapLoader.bottomMost)
					gyPlayerMove.moveY = 0;
				float deltaTime = Time.fixedDeltaTime;
				cameraMove.mapPreviewObj.transform.Translate(gyPlayerMove.moveX * gyPlayerMove.speedX * deltaTime * 10, gyPlayerMove.moveY * gyPlayerMove.speedY * deltaTime * 10, 0);
				return ;
			}

			gyPlayerMove.characterController2D.Move(gyPlayerMove.moveX * gyPlayerMove.speedX, gyPlayerMove.moveY * gyPlayerMove.speedY, gyPlayerMove.jump, true, true);

			if (uid != GlobalCache.SelectedCharacterUid)
				return ;

			// PlayerMoveSynchronization sets endTime 0.5 s ahead; once that time passes, no move
			// packet is sent.
			if (Time.time > gyPlayerMove.endTime)
				return ;

			var dos = new DataOutputStream(5);
			dos.WriteShort(ChannelCommandConstants.PLAYER_MOVE);
			dos.WriteSByte((sbyte) gyPlayerMove.moveX);
			dos.WriteSByte((sbyte) gyPlayerMove.moveY);
			dos.WriteBool(gyPlayerMove.jump);
			WebSocketChannelClient.Send(dos.ToByteArray());
		}

	    public void PlayerMoveSynchronization() {
		    gyPlayerMove.endTime = Time.time + 0.5f;
	    }

	}
}
