/// <summary>
/// Selection panel cell for a building's steam power: the rate it receives as a consumer or puts
/// out as a producer, kept live.
/// </summary>
public class PowerConsumerListItem : GridItem
{
    PowerConsumer consumer;
    PowerProducer producer;

    public void LoadPowerConsumer(PowerConsumer c)
    {
        consumer = c;
        producer = null;
        loadedObject = c;
        Refresh();
    }

    public void LoadPowerProducer(PowerProducer p)
    {
        producer = p;
        consumer = null;
        loadedObject = p;
        Refresh();
    }

    public override void Refresh()
    {
        iconImage.sprite = IconManager.SpriteForItem(ItemType.UtilitySteamPower);
        float rate = null != consumer ? consumer.lastSupplyRate : (null != producer ? producer.lastOutputRate : 0f);
        buttonText.text = TextDisplay.FormatDecimal(rate);
    }

    void Update()
    {
        Refresh();
    }
}
