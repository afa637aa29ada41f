namespace dorlaTor.PSSDK
{
	// Unit: Generic
	// Enumerations

	// Generic

	// Result
	// Результат выполнения функции
	// se PSSDKRES*



	// NetAdapter unit

	// Network adapter type
	// Тип сетевого адаптера
	public enum HNNetAdapterType
	{
		atEthernet   =  0,		//< Ethernet адаптер
		atTokenRing  =  1,		//< Token Ring адаптер
		atFDDI       =  2,		//< FDDI адаптер
		atWAN        =  3,		//< WAN адаптер
		atLBTcp      =  4,		//< Loop-back TCP адаптер 
		atLBUdp      =  5,		//< Loop-back UDP адаптер
		/// <summary>
		/// atUnknown is -1, outside the 0 to 5 range of the real adapter types.
		/// </summary>
		atUnknown	 = -1		//< Тип неизвестен
	}

	// Statistics type
	// Тип статистики
	public enum HNStatisticsType
	{
		/// <summary>
		/// Reported through OnStatisticsEventHandler, which passes the value as ref long.
		/// </summary>
		stNdisTranWithoutErr	= 0,	//< Number of packets successfully transmitted (low level network card driver counters)
		stNdisRecvWithoutErr	= 1,	//< Number of packets successfully received (same)
		stNdisTranWithErr		= 2,	//< Number of packets not transmitted because of error (same)
		stNdisRecvWithErr		= 3,	//< Number of packets not received because of error (same)
		stNdisMissed			= 4,	//< Number of packets dropped by low level driver because there was no free receiving buffer
		stBpfReceive			= 5,	//< Number of packets processed by filter
		stBpfAccept				= 6,	//< Packet matched filter
		stBpfReject				= 7,	//< Packet not matched filter
		stBpfProcess			= 8		//< Number of packets processed by <see cref="HNPacketProcess">HNPacketProcess</see> callback
	}




	// TCP session unit

	// Session type
	// Тип сессии
	public enum HNTcpSessionType
	{
		stIpv4		= 0,	//< IPV4
		stIpv6		= 1		//< IPV6
	}

	// Session state
	// Состояние сессии
	public enum HNTcpState
	{
		tsCreated		= 0,  //< Режим установления физического соединения клиента с сервером (сессия создается, но не установлена)
		tsEstablished	= 1,  //< Сессия установлена (прошло 3-way хэндшейк)
		tsClosed		= 2   //< Сессия закрыта
	}
	
	// Reason of session removal
	// Причина закрытия сессии
	public enum HNTcpCloseReason
	{
		crNormal	= 0,	//< Закрытия из-за 4-way хэндшейк
		crTimeOut	= 1,	//< Закрытие из-за истечения таймаута
		crDataLost	= 2,	//< Закрытия из-за получения фрейма с подтвержденными, но не полученными данными
		crRecvRst	= 3,	//< Закрытие из-за получения RST
		crManual	= 4		//< Закрытие сессии вручную вызовом PS_SessionClose
	}


	// Packet process result codes
	// Результат обработки пакета обработчиком событий
	public enum HNTcpReturnReason
	{
		/// <summary>
		/// Reported per packet through OnPacketReturnEventHandler.
		/// </summary>
		rrNormal		= 0,	//< Пакет обработан
		rrUnkType		= 1,	//< Неизвестный тип пакета
		rrIncPacket		= 2,	//< Битый пакет
		rrIncIpSum		= 3,	//< IP сумма не подсчитана
		rrIncTcpSum		= 4,	//< TCP сумма не подсчитана
		rrDataRetrans	= 5,	//< Ретрансмит пакета
		rrCloseSession	= 6		//< Закрытие сессии из-за получения нетипичного фрейма
	}



	// Capture unit

	// Capture file format
	// Формат файла сбора
	public enum HNCapFormat
	{
		cfTcpdump	= 0,	//< Формат tcpdump
	}




	// UserFilter unit

	// MAC filter mode
	// Режим MAC фильтра
	public enum HNMacFilter
	{
		/// <summary>
		/// Every mode except mfEmpty is a single bit. Broadcast plus own frames is its own value 4,
		/// while 1 | 2 gives 3, which is not a named mode.
		/// </summary>
		mfEmpty			 =  0,	//< Никакие пакеты не принимаются
		mfBroadcast      =  1,	//< Принимаются только широковещательные фреймы (FF:FF:FF:FF:FF:FF)
		mfOwnerRecv      =  2,	//< Принимаются только фреймы, MAC адрес которых совпадает с MAC адресом станции (ОБНОВЛЯЕТСЯ УПРАВЛЯЕМЫМ ДРАЙВЕРОМ)
		mfOwnerAll       =  4,	//< Принимаются фреймы, MAC адрес которых совпадает с MAC адресом станции и широковещательные фреймы (ОБНОВЛЯЕТСЯ УПРАВЛЯЕМЫМ ДРАЙВЕРОМ)
		mfAll            =  8	//< Принимаются все фреймы
	}

	// USER_FLT unit

	// Bpf assember error codes
	// Коды ошибок BPF ассемблера
	public enum HNBpfErrorType
	{
		/// <summary>
		/// Passed to OnBPFAsmErrorEventHandler together with the PSSDKRES code, the line and the
		/// position.
		/// </summary>
		betBpfWarning = 0,		//< BPF программа содержит нефатальную ошибку
		betBpfError   = 1		//< Фатальная ошибка в BPF программе
	}

	// State unit

	// Possible network adapter changes
	// Возможные модификации сетевого адаптера
	public enum HNNetAdapterStateChange
	{
		/// <summary>
		/// Each value is a distinct bit, from 0x01 to 0x20. The enum has no [Flags] attribute, so
		/// ToString of a combined value gives a number, not names.
		/// </summary>
		scConnect				= 0x001,	//< Network cable is connected (not applied to loop-back)
		scDisconnect			= 0x002,	//< Network cable is disconnected (not applied to loop-back)
		scInterfaceBind			= 0x004,	//< Interface successfully reopen after it was unbound not applied to loop-back)
		scInterfaceUnbind		= 0x008,	//< Interface was unbound in control panel (not applied to loop-back)
		scSystemPowerOn			= 0x010,	//< System power on... (on all adapters)
		scSystemPowerOff		= 0x020		//< System power off... (on all adapters)
	}

	// Config unit

	// Adapter configuration changes
	// Возможные изменения конфигурации сетевого адаптера (параметры протоколов)
	// not applied to loop-back
	public enum HNAdapterConfigChange
	{
		/// <summary>
		/// acDelete is 0 and the changes from 1 to 32 are distinct bits, but acCreate (0x0FFF) sets
		/// all twelve low bits. A bit test such as (x &amp; acIpChange) != 0 is therefore also true
		/// for acCreate, since 0x0FFF &amp; 0x01 = 0x01, so acCreate has to be checked by equality
		/// before any bit test.
		/// </summary>
		acDelete			= 0,    //< Переход в состояние acDelete означает, что устройство более не существует (see PS_AddConfigChangeHandler)
		acIpChange			= 1,	//< Устройство имеет ненулевой IP адрес привязанный к нему
		acIpDhcpChange		= 2,	//< Устройство получает IP адрес по протоколу DHCP (настройки сетевого соединения)
		acIpGatewayChange	= 4,	//< Устройство имеет шлюз по умолчанию (настройки сетевого соединения)
		acIpDnsChange		= 8,	//< Устройство имеет в качестве DNS сервера IP адреса, отличные от 0.0.0.0 (настройки сетевого соединения)
		acZeroBroadcastState= 16,	//< Устройство использует 0 или 1 в широковещательных пакетах (configuration parameters)
		acDhcpState			= 32,	//< Устройство получает DHCP адрес (настройки сетевого соединения)
		acCreate			= 0x0FFF//< Переход адаптера в состояние acCreate происходит при создании устройства (see PS_AddConfigChangeHandler) (internal)
	}



	// Packet unit

	// OSI Network layer address type for networks supporting more than 48 bit address family (not applied to loop-back)
	// Тип сетевого адреса второго уровня OSI (не применимо к loop-back)
	public enum HNLBAddrType
	{
		/// <summary>
		/// latUnknown is -1, outside the 0 to 1 range of the known families.
		/// </summary>
		latUnknown	= -1,	//< Address type unknown
		latIPv4		= 0,	//< Address was IPv4
		latIPv6		= 1		//< Address was IPv6 format returned by PS_PacketGetAddr function
	}

	// OSI Network layer address comparison by direction flag
	// Режим сравнения сетевых адресов второго уровня OSI
	public enum HNLBDirection
	{
		/// <summary>
		/// Passed to the connect, disconnect, TCP and UDP packet handlers. ldUnknown (-1) means the
		/// direction was not identified.
		/// </summary>
		ldUnknown	= -1,	//< Direction is not identified
		ldL2R		= 0,	//< Compare source address for packet received from left side interface using source address or compare destination address for packet received from right side interface using destination address
		ldR2L		= 1		//< Compare source address for packet received from right side interface using source address or compare destination address for packet received from left side interface using destination address
	}

	// Port comparison mode for TCP and UDP packets (not applied to loop-back)
	// Режим сравнения портов транспортного уровня TCP и UDP (не применимо к loop-back)
	public enum HNLBPortFilter
	{
		lpfLocal	= 0,	//< Выполняется сравнение свойства порт, получаемое с помощью PS_PacketGetTcpPort или PS_PacketGetUdpPort
		lpfRemote	= 1,	//< Выполняется сравнение свойства DPort, получаемого с помощью PS_PacketGetTcpPort или PS_PacketGetUdpPort
		lpfAny		= 2		//< Выполняется сравнение любого из портов
	}
}
